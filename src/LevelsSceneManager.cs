/*
 * Builds the level-select grid, where each child of LevelsParent is one level button. Unlocked
 * buttons get a click listener that starts that level, and they show their 1-based number and any
 * earned stars. Locked buttons show only their lock element. The static LevelStars array is read
 * from the "LSTARS" preference once per run and padded to the button count. Unlock state and the
 * stars shown both come from SettingsManager, so the grid relies on that object already holding
 * its loaded data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelsSceneManager : Singleton<LevelsSceneManager>
{
    public Transform LevelsParent;
    public Color CompleteColor;
    public Color IncompleteColor;

    /// <summary>
    /// Static, so it survives scene reloads; the null check in Start loads it only on the first
    /// visit in a run.
    /// </summary>
    private static int[] LevelStars = null;
    private void Start()
    {
        AdManager.HideBanner();
        int LevelCount = LevelsParent.childCount;
        if (LevelStars == null)
        {
            if (PlayerPrefs.HasKey("LSTARS"))
            {
                LevelStars = JsonConvert.DeserializeObject<int[]>(PlayerPrefs.GetString("LSTARS"));
                // Saved data may cover fewer levels than there are buttons; padding to LevelCount
                // keeps index i valid for every button.
                if (LevelStars.Length < LevelCount)
                {
                    LevelStars = Utils.Resize(LevelStars, LevelCount);
                }
            }
            else
            {
                LevelStars = new int[LevelsParent.childCount];
            }
        }
        for (int i = 0; i < LevelCount; i++)
        {
            if (SettingsManager.Instance.IsLevelUnlocked(i))
            {
                // Copy the loop variable: a for-loop's i is one variable shared by all iterations,
                // so capturing it directly would make every button start level LevelCount.
                int j = i;
                LevelsParent.GetChild(i).GetComponent<Button>().onClick.AddListener(
                    () =>
                        StartLevel(j)
                    );
                // Element 0 is the locked look and element 1 the number label; unlocked levels
                // swap them, so button 0 shows "1".
                Utils.GetChild(LevelsParent, i, 0).gameObject.SetActive(false);
                Utils.GetChild(LevelsParent, i, 1).gameObject.SetActive(true);
                Utils.GetChild(LevelsParent, i, 1).GetComponent<Text>().text = (i + 1).ToString();
                // With no star data, or an array too short for this lookup, the star images keep
                // their prefab color.
                if (SettingsManager.Instance.LevelStars != null)
                    if (i + 1 < SettingsManager.Instance.LevelStars.Length)
                        for (int k = 0; k < SettingsManager.Instance.LevelStars[i + 1]; k++)
                        {
                            Utils.GetChild(LevelsParent, i, 3, k).GetComponent<Image>().color = CompleteColor;
                        }
            }
            else
            {
                Utils.GetChild(LevelsParent, i, 1).gameObject.SetActive(false);
                Utils.GetChild(LevelsParent, i, 0).gameObject.SetActive(true);
            }
        }
    }

    public void StartLevel(int i)
    {
        Dictionary<object, object> Data = new Dictionary<object, object>();
        Data.Add("level", i);
        SceneChanger.Gameplay(Data);
    }

    public void MainMenu()
    {
        SceneChanger.MainMenu();
    }

    public void PlayClick()
    {
        AudioManager.PlayClick();
    }
}
