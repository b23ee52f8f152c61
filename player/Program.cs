using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The console player: does the Unity player's part. It loads scene 0 and reads commands, one a
/// line, until the input ends (see the README for the list).
/// </summary>
public static class Program
{
    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
            Run(line);
    }

    /// <summary>Registers the scenes and the leaderboard service, and loads scene 0.</summary>
    public static void Start()
    {
        Scenes.Register();
        WWW.Hosts["dashboard.example"] = Dashboard.Handle;
        SceneManager.LoadScene((int)SceneIndices.MainMenu);
        Engine.Frame();
    }

    public static void Wait(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / Engine.FrameLength); i++)
            Engine.Frame();
    }

    /// <summary>Objects at a path from a root down: a part is a name, a child's index, or * for every child.</summary>
    public static List<GameObject> Find(string path)
    {
        string[] parts = path.Split('/');
        var found = Engine.Roots.Where(g => g.name == parts[0]).Take(1).ToList();
        foreach (string part in parts.Skip(1))
            found = found.SelectMany(g => Enumerable.Range(0, g.transform.childCount).Select(i => g.transform.GetChild(i).gameObject)
                .Where((c, i) => part == "*" || part == i.ToString() || c.name == part).Take(part == "*" ? int.MaxValue : 1)).ToList();
        if (found.Count == 0) Console.WriteLine("no object at " + path);
        return found;
    }

    public static void Run(string line)
    {
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        float F(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        try
        {
            switch (words[0])
            {
                case "wait": Wait(F(1)); return;
                case "show": Show(words.Length > 1 ? Find(words[1]) : Engine.Roots.ToList()); return;
                case "click":
                    foreach (GameObject g in Find(words[1]))
                    {
                        Button b = g.GetComponent<Button>();
                        if (b != null && g.activeInHierarchy && b.enabled && b.interactable) b.onClick.Invoke();
                        else Console.WriteLine(g.name + " can't be pressed");
                    }
                    break;
                case "type":
                    string text = line.TrimStart().Length > 6 + words[1].Length ? line.TrimStart().Substring(6 + words[1].Length) : "";
                    foreach (GameObject g in Find(words[1])) g.GetComponent<InputField>().text = text;
                    break;
                case "down":
                case "drag":
                case "up":
                    var handler = BaseTouchHandler.Instance;
                    words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (handler == null || !handler.enabled || !handler.gameObject.activeInHierarchy) { Console.WriteLine("touch is off"); break; }
                    // A canvas point; a device gives the screen pixel, from the bottom left of the 720 x 1280 screen.
                    Input.mousePosition = new Vector3(F(1) + 360, F(2) + 640);
                    if (words[0] == "down") handler.OnPointerDown(new PointerEventData());
                    else if (words[0] == "drag") handler.OnDrag(new PointerEventData());
                    else handler.OnPointerUp(new PointerEventData());
                    break;
                case "hit":
                    foreach (GameObject g in Find(words[1])) g.SendMessage("OnCollisionExit2D", new Collision2D());
                    break;
                case "enter":
                    foreach (GameObject t in Find(words[1]))
                        foreach (GameObject o in Find(words[2]))
                        {
                            Collider2D tc = t.GetComponent<Collider2D>(), oc = o.GetComponent<Collider2D>();
                            t.SendMessage("OnTriggerEnter2D", oc);
                            o.SendMessage("OnTriggerEnter2D", tc);
                        }
                    break;
                default: Console.WriteLine("unknown command: " + words[0]); return;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        // The input ends its frame; a tenth of a second passes before the next command, as between a person's taps.
        Engine.EndOfFrame();
        Wait(0.1f);
    }

    static void Show(List<GameObject> objects)
    {
        foreach (GameObject g in objects) Show(g, 0);
    }

    static void Show(GameObject g, int depth)
    {
        var parts = new List<string> { new string(' ', depth * 2) + g.name };
        if (!g.activeSelf) parts.Add("(inactive)");
        if (g.GetComponent<Text>() is Text t && t.enabled) parts.Add("\"" + t.text + "\"" + (t.color.ToString() == "#FFFFFF" ? "" : " " + t.color));
        if (g.GetComponent<InputField>() is InputField f) parts.Add("[" + f.text + "]");
        if (g.GetComponent<TextMesh>() is TextMesh m) parts.Add("\"" + m.text + "\"");
        if (g.GetComponent<Image>() is Image i && i.enabled) parts.Add("image " + i.color);
        if (g.GetComponent<Button>() is Button b && b.enabled) parts.Add(b.interactable ? "button" : "button (not interactable)");
        foreach (MonoBehaviour c in g.GetComponents<MonoBehaviour>().Where(c => !c.enabled)) parts.Add("(" + c.GetType().Name + " off)");
        if (g.transform.localRotation.eulerAngles.z is float z && z != 0) parts.Add(FormattableString.Invariant($"turned {z:0}"));
        if (g.GetComponent<Animator>() is Animator a && a.Trigger != null) parts.Add("animation " + a.Trigger);
        Vector3 p = g.transform.position * 100; // in canvas pixels: 1 world unit is 100
        parts.Add(FormattableString.Invariant($"at {p.x:0.#} {p.y:0.#}"));
        Console.WriteLine(string.Join(" ", parts));
        for (int k = 0; k < g.transform.childCount; k++) Show(g.transform.GetChild(k).gameObject, depth + 1);
    }
}
