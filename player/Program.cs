using System;
using System.Globalization;
using UnityEngine;

// The start: plays the Unity player's part. It registers a builder for each scene with the engine stand-in,
// loads "Loading" (or the scene named by the first argument) and runs frames on what is typed into it.
public static class Program
{
    private const float LineSpan = 0.5f;

    public static int Main(string[] args)
    {
        Scenes.Register();
        Host.LoadScene(args.Length > 0 ? args[0] : "Loading");
        Host.Run(LineSpan);
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Play(line);
            Host.Run(LineSpan);
        }
        Console.Out.Flush();
        return 0;
    }

    // One typed line: KeyCode names tap keys, "wait S" runs S seconds, "PAD n AXIS i V" holds an axis,
    // "PAD n BUTTON i" taps a pad button.
    public static void Play(string line)
    {
        var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < words.Length && !Host.QuitRequested; i++)
        {
            KeyCode key;
            if (words[i] == "wait" && i + 1 < words.Length)
                Host.Run(float.Parse(words[++i], CultureInfo.InvariantCulture));
            else if (words[i] == "PAD" && i + 4 < words.Length && words[i + 2] == "AXIS")
            {
                Host.SetAxis(int.Parse(words[i + 1]), int.Parse(words[i + 3]), float.Parse(words[i + 4], CultureInfo.InvariantCulture));
                i += 4;
            }
            else if (words[i] == "PAD" && i + 3 < words.Length && words[i + 2] == "BUTTON")
            {
                Host.TapButton(int.Parse(words[i + 1]), int.Parse(words[i + 3]));
                Host.Run(2 * Host.FrameStep);
                i += 3;
            }
            else if (!char.IsDigit(words[i][0]) && Enum.TryParse(words[i], true, out key))
            {
                Host.Tap(key);
                Host.Run(2 * Host.FrameStep);
            }
            else
                Console.Error.WriteLine("unknown word: " + words[i]);
        }
    }
}
