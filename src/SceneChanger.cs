/*
 * Loads the gameplay, main menu or campaign scene by build index and stores an optional dictionary
 * in a static field. The new scene reads it with GetData.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;

public class SceneChanger
{
    /// <summary>
    /// Every load call overwrites this, so loading without data clears what an earlier call passed;
    /// reading it does not clear it.
    /// </summary>
    private static Dictionary<object, object> Data = null;

    public static void Gameplay(Dictionary<object, object> Data = null)
    {
        SceneChanger.Data = Data;
        SceneManager.LoadScene((int)SceneIndices.Gameplay);
    }

    public static void MainMenu(Dictionary<object, object> Data = null)
    {
        SceneChanger.Data = Data;
        SceneManager.LoadScene((int)SceneIndices.MainMenu);
    }

    public static void Campaign(Dictionary<object, object> Data = null)
    {
        SceneChanger.Data = Data;
        SceneManager.LoadScene((int)SceneIndices.Campaign);
    }


    public static Dictionary<object, object> GetData()
    {
        return Data;
    }
}
