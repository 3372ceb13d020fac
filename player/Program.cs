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
            float value;
            int pad, index;
            if (words[i] == "wait" && i + 1 < words.Length && float.TryParse(words[i + 1], CultureInfo.InvariantCulture, out value))
            {
                Host.Run(value);
                i++;
            }
            else if (words[i] == "PAD" && i + 4 < words.Length && words[i + 2] == "AXIS" && int.TryParse(words[i + 1], out pad)
                && int.TryParse(words[i + 3], out index) && float.TryParse(words[i + 4], CultureInfo.InvariantCulture, out value)
                && pad >= 0 && pad < 2 && index >= 0 && index < 12)
            {
                Host.SetAxis(pad, index, value);
                i += 4;
            }
            else if (words[i] == "PAD" && i + 3 < words.Length && words[i + 2] == "BUTTON" && int.TryParse(words[i + 1], out pad)
                && int.TryParse(words[i + 3], out index))
            {
                Host.TapButton(pad, index);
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
