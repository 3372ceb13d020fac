// Stand-in for the Unity engine (not Unity's code): on-screen text (UnityEngine.UI.Text, TMPro.TMP_Text); the screen is standard output.
using System;

namespace UnityEngine
{
    // What the frame loop prints: "name: text" when a visible text changes.
    internal interface IScreenText
    {
        string ScreenText { get; }
        string LastShown { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour, IScreenText
    {
        public string text = "";
        public Color color = Color.white;
        [NonSerialized] private string lastShown;

        string IScreenText.ScreenText { get { return text; } }
        string IScreenText.LastShown { get { return lastShown; } set { lastShown = value; } }
    }
}

namespace TMPro
{
    using UnityEngine;

    /// <summary>
    /// Concrete here; in TextMeshPro, TMP_Text is abstract.
    /// </summary>
    public class TMP_Text : Behaviour, IScreenText
    {
        public string text = "";
        public Color color = Color.white;
        [NonSerialized] private string lastShown;

        public void SetText(string value) { text = value; }
        string IScreenText.ScreenText { get { return text; } }
        string IScreenText.LastShown { get { return lastShown; } set { lastShown = value; } }
    }

    public class TextMeshPro : TMP_Text { }
}
