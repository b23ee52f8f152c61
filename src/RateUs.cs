/*
 * Star-rating popup that is created from a prefab on the first Show and reactivated afterwards.
 * SetStar lights the stars up to the tapped one and records it, and Cancel only hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateUs : Singleton<RateUs>
{
    public Image[] Stars;
    public Color EnabledColor = Color.blue;
    public Color DisabledColor = Color.white;
    int Rating;
    bool[] StarColors = new bool[5];
    public static void Show()
    {
        if (Instance == null)
        {
            Instantiate(SharedReferences.Instance.Prefab_RateUs);
        }
        else
            Instance.gameObject.SetActive(true);
    }

    public void SetStar(int i)
    {
        // SetStar(2) lights stars 0 to 2 and dims the rest; Rating keeps the zero-based index.
        for (int j=0;j <=i;j++)
        {
            Stars[j].color = EnabledColor;
        }
        for(int j=i + 1;j<Stars.Length;j++)
        {
            Stars[j].color = DisabledColor;
        }
        Rating = i;
    }

    public void Submit()
    {
        Debug.Log(Rating);
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }
}
