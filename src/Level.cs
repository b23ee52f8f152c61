/*
 * Holds a level's grid of tile types and healths, loaded from JSON in Resources. Level 3 loads
 * from Levels/level3 with no extension and saves as Levels/level3.json; GetLevel returns null when
 * the asset is absent.
 */
using Newtonsoft.Json;
using UnityEngine;

public class Level {
	public int LevelNumber;
	public int Height = 9;
	public TileType[,] Cells = new TileType[9, 11];
	public int[,] Healths = new int[9, 11];

	public static string GetSaveLevelName(int level) {
		return GetLoadLevelName(level) + ".json";
	}

	public static string GetLoadLevelName(int level) {
		return "Levels/level" + level;
	}

	public static Level GetLevel(int LevelNumber) {
		TextAsset text = Resources.Load<TextAsset>(GetLoadLevelName(LevelNumber));
		if (text == null)
			return null;
		return JsonConvert.DeserializeObject<Level>(text.text);
	}
}
