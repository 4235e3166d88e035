using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the example as a player would: loads a scene and types its commands.</summary>
static class Play
{
    static StringWriter log;

    /// <summary>What the game has logged since the scene was loaded.</summary>
    public static string Log => log.ToString();

    public static void Load(string scene)
    {
        log = new StringWriter();
        Console.SetOut(log);
        Program.Load(scene);
    }

    /// <summary>Runs the commands and returns what they print.</summary>
    public static string Do(params string[] commands) => string.Concat(commands.Select(Program.Execute));

    public static T Get<T>(string path) => GameObject.Find(path).GetComponent<T>();

    public static GameObject[] Roots(string name) =>
        UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().Where(go => go.name == name).ToArray();
}
