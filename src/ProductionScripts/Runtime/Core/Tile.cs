/*
 * Draws one board square from state that its setters only store: each Update colours the line from
 * the odd flag (one of two player colours), then moves it half way to white when blessed, or makes
 * it plain white while highlighted, and sets the label. The label shows Mark's text for one
 * second, and otherwise the text from SetMagic or Bless.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class Tile : MonoBehaviour
{
    public enum Message { Trap, Arrow }

    private LineRenderer square;
    private TMP_Text label;

    // kept here and applied in Update: SetOdd and SetMagic may come before Awake (a tile in an inactive drawer)
    private bool odd;
    private bool highlighted;
    private bool blessed;
    private string text = "";
    private string markText;
    private Coroutine markCr;

    public bool Blessed
    {
        get { return blessed; }
    }

    private void Awake()
    {
        square = GetComponent<LineRenderer>();
        label = GetComponent<TMP_Text>();
    }

    private void Update()
    {
        Color c = odd ? PlayerColor.Player2 : PlayerColor.Player1;
        if (blessed)
            c = Color.Lerp(c, Color.white, 0.5f);
        if (highlighted)
            c = Color.white;
        if (square)
            square.startColor = square.endColor = c;
        string shown = markText != null ? markText : text;
        if (label && label.text != shown)
            label.text = shown;
    }

    public void SetOdd(bool o)
    {
        odd = o;
    }

    public void SetHighlight(bool b)
    {
        highlighted = b;
    }

    public void SetMagic(ArenaPlayer.MAGIC id, int count, ArenaPlayer player)
    {
        if (id == ArenaPlayer.MAGIC.Move)
        {
            text = "Move";
            return;
        }
        if (id == ArenaPlayer.MAGIC.Cancel)
        {
            text = "Cancel";
            return;
        }
        // Other ids take the Name of the first Magic entry with a matching Id, or the enum name if
        // none matches, then the count: a count of 3 ends the text in " x3".
        text = id.ToString();
        for (int i = 0; i < player.Magic.Length; i++)
        {
            if (player.Magic[i].Id == id)
            {
                text = player.Magic[i].Name;
                break;
            }
        }
        text += " x" + count;
    }

    public void Mark(Message m, string t)
    {
        // Stopping the earlier timer keeps it from clearing the new text before the new second is
        // up.
        if (markCr != null)
            StopCoroutine(markCr);
        markCr = StartCoroutine(mark(t));
    }

    private IEnumerator mark(string t)
    {
        markText = t;
        yield return new WaitForSeconds(1f);
        markText = null;
        markCr = null;
    }

    public void Bless()
    {
        blessed = true;
        text = "+";
    }
}
