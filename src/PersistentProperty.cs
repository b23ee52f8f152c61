using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An integer kept in PlayerPrefs under Key and optionally mirrored into a Text label with a
/// suffix.
/// </summary>
class PersistentProperty {
	private readonly string Key;
	public int Value { get; private set; }

	private string Suffix;
	private Text ValueText;

	public PersistentProperty(string Key,int Default) {
		this.Key = Key;
		Value = PlayerPrefs.GetInt(Key, Default);
	}

	public bool Add(int Delta) {
		// Changes that would go below zero are refused: with Value 5, Add(-7) returns false and
		// changes nothing, while Add(-5) leaves 0.
		if (Value + Delta < 0)
			return false;

		Value+=Delta;
		PlayerPrefs.SetInt(Key, Value);

		if (ValueText != null)
			ValueText.text = Value + Suffix;
		return true;
	}

	public void SetText(Text ValueText, string Suffix = "") {
		this.ValueText = ValueText;
		this.Suffix = Suffix;
		ValueText.text = Value + Suffix;
	}
}
