using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the game's scenes through player/, as the start does, with fresh settings, a data folder of its own
// and the screen captured. The engine and the game keep static state, so tests run one at a time.
public sealed class Game : IDisposable
{
    public readonly StringWriter Screen = new StringWriter();
    /// <summary>
    /// A fresh folder per game, so the Player.log and rad.cfg of one test never reach another; "N"
    /// gives the Guid as 32 hex digits with no hyphens.
    /// </summary>
    public readonly string Data = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));

    public Game(string scene)
    {
        Host.Reset();
        Host.DataPath = Data;
        Host.Screen = Screen;
        GameSettings.Magic = GameSettings.Demo = GameSettings.Jitter = GameSettings.Floater = true;
        GameSettings.Rainbows = GameSettings.Bloom = true;
        GameSettings.Reticle = GameSettings.Paper = GameSettings.AIBattles = false;
        GameSettings.ThreeSixtyControls = GameSettings.Allow0 = false;
        // Clears the private flag so the settings count as not yet loaded, as at a new start of
        // the program.
        typeof(GameSettings).GetField("loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        ChessInputMapping.LoadDefault();
        ChessInput.LeftAI = ChessInput.RightAI = false;
        // A fixed seed, so the AI's choices repeat from run to run.
        UnityEngine.Random.InitState(7);
        Scenes.Register();
        Host.LoadScene(scene);
        Host.Run(0.5f);
    }

    // Types lines into the game as the start does, each followed by half a second of frames.
    public void Type(params string[] lines)
    {
        foreach (var line in lines)
        {
            Program.Play(line);
            Host.Run(0.5f);
        }
    }

    public string Log
    {
        get { return File.ReadAllText(Path.Combine(Data, "Player.log")); }
    }

    public static T One<T>()
    {
        // The first one found; it throws when there is none.
        return Host.FindAll<T>()[0];
    }

    public void Dispose()
    {
        // Resets the static host state, so the next test starts with nothing left over.
        Host.Reset();
    }
}
