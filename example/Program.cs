using System;
using System.Globalization;
using System.Text;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part: loads a scene, runs its first frame, then turns typed commands, one a
/// line, into clicks, key presses and time until quit or the end of input.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Load(args.Length > 0 ? args[0] : "Menu");
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.Write(Execute(line));
        }
    }

    /// <summary>Starts afresh with the named scene and runs its first frame (Awake, Start).</summary>
    public static void Load(string scene)
    {
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(scene);
        Engine.Run(Engine.FrameTime);
    }

    /// <summary>Runs one command and returns what it prints.</summary>
    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        GameObject target = words.Length > 1 ? GameObject.Find(words[1]) : null;
        switch (words[0])
        {
            case "click" when target != null:
                target.GetComponent<Button>().onClick.Invoke();
                Engine.Run(Engine.FrameTime);
                return "";
            case "type" when target != null:
                target.GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
                return "";
            case "hold":
                Hold(words[1], float.Parse(words[2], CultureInfo.InvariantCulture));
                return "";
            case "press":
                Hold(words[1], Engine.FrameTime);
                return "";
            case "wait":
                Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return "";
            case "leave":
                NetworkManager.Singleton.DisconnectClient(ulong.Parse(words[1]));
                return "";
            case "show" when words.Length == 1:
                return ShowRoots();
            case "show":
            case "click":
            case "type":
                return target == null ? $"{words[1]} not found\n" : Show(words[1], target);
            default:
                return $"unknown command: {line}\n";
        }
    }

    static void Hold(string key, float seconds)
    {
        KeyCode code = Enum.Parse<KeyCode>(key, ignoreCase: true);
        Input.SetKey(code, true);
        Engine.Run(seconds);
        Input.SetKey(code, false);
    }

    static string Show(string path, GameObject target)
    {
        var text = new StringBuilder($"{path} {target.transform.position}");
        string content = target.GetComponent<TMP_Text>()?.text ?? target.GetComponent<InputField>()?.text;
        if (content != null)
        {
            text.Append($" \"{content}\"");
        }
        text.Append('\n');
        foreach (Transform child in target.transform)
        {
            text.Append(Line(child.gameObject));
        }
        return text.ToString();
    }

    static string ShowRoots()
    {
        var text = new StringBuilder();
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            text.Append(Line(root));
        }
        return text.ToString();
    }

    static string Line(GameObject go) => $"  {go.name} {go.transform.position}{(go.activeSelf ? "" : " inactive")}\n";
}
