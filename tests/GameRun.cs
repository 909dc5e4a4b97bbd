using System;
using System.IO;
using UnityEngine;
using Xunit;

// One engine, shared statics: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the start program does (GameBootstrap.Boot through the engine's start-up),
/// each run with its own saved-prefs file, and feeds it the start program's commands.
/// </summary>
public sealed class GameRun : IDisposable
{
    public readonly string Prefs;
    readonly bool ownPrefs;
    public readonly StringWriter Log = new StringWriter();

    public GameRun(bool batchMode = false, string prefsFile = null)
    {
        ownPrefs = prefsFile == null;
        Prefs = prefsFile ?? Path.Combine(Path.GetTempPath(), "tanks-" + Guid.NewGuid().ToString("N") + ".prefs");
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Prefs);
        Engine.Reset();
        Engine.Out = Log;
        NetGame.Active = false;
        TouchControls.NetMode = false;
        UnityEngine.Random.InitState(7);
        Engine.Boot(batchMode ? new[] { "-batchmode" } : new string[0], typeof(GameBootstrap).Assembly);
    }

    public static GameManager Gm => GameManager.Instance;

    public GameRun Do(string commands)
    {
        foreach (string line in commands.Split('\n')) Engine.Execute(line);
        return this;
    }

    /// <summary>Everything the last frame drew, one control a line, as the `gui` command prints it.</summary>
    public string Drawn => string.Join("\n", Engine.LastGui);

    /// <summary>Starts a battle as the hangar's buttons do and lets the scene build.</summary>
    public GameRun Battle(GameManager.GameMode mode)
    {
        Gm.RequestBattle(mode);
        return Do("frames 3");
    }

    public void Dispose()
    {
        Engine.Reset();
        Engine.Out = Console.Out;
        if (ownPrefs) File.Delete(Prefs);
    }
}
