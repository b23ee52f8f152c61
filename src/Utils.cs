using System;
using System.Globalization;
using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Walks an index path down the hierarchy: GetChild(t, 2, 0) is t.GetChild(2).GetChild(0).
    /// </summary>
    public static Transform GetChild(this Transform t, params int[] Path)
    {
        foreach (int i in Path)
            t = t.GetChild(i);
        return t;
    }

    public static void SetActive(bool Active, params GameObject[] Objects)
    {
        foreach (GameObject g in Objects)
            g.SetActive(Active);
    }

    public static T[] Resize<T>(T[] Array, int Size)
    {
        T[] Resized = new T[Size];
        System.Array.Copy(Array, Resized, Math.Min(Array.Length, Size));
        return Resized;
    }

    /// <summary>
    /// One past the largest value of the enum, so an array of that size can be indexed by every value.
    /// </summary>
    public static int GetMaxValue<T>() where T : struct, Enum
    {
        int Max = 0;
        foreach (T v in Enum.GetValues(typeof(T)))
            Max = Math.Max(Max, Convert.ToInt32(v));
        return Max + 1;
    }

    public static bool GetBool(string Key, bool Default)
    {
        return PlayerPrefs.GetInt(Key, Default ? 1 : 0) != 0;
    }

    public static void SetBool(string Key, bool Value)
    {
        PlayerPrefs.SetInt(Key, Value ? 1 : 0);
    }

    public static DateTime GetDate(string Key)
    {
        return DateTime.Parse(PlayerPrefs.GetString(Key), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }

    public static void SetDate(string Key, DateTime Value)
    {
        PlayerPrefs.SetString(Key, Value.ToString("o", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Destroys the children of Parent from index From on; the ones before it stay.
    /// </summary>
    public static void DestroyChildren(int From, GameObject Parent)
    {
        for (int i = From; i < Parent.transform.childCount; i++)
            UnityEngine.Object.Destroy(Parent.transform.GetChild(i).gameObject);
    }
}
