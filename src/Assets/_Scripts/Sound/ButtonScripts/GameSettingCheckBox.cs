/*
 * Toggles one GameSettings entry: a press inverts its stored value, and every frame the check mark
 * follows that value. Selection doubles the outline width recorded in Awake. Update paints the
 * label and lines white while selected and in the player 1 or player 2 colour otherwise, and
 * disabling the object clears the selection.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GameSettingCheckBox : MonoBehaviour, ButtonPressable
{
    private TMP_Text label;
    private LineRenderer[] lines;

    public GameObject check;
    public bool Selected, p2Color;
    public GameSettings.Setting Setting;

    private float boxWidth;

    public void ButtonPress()
    {
        GameSettings.Set(Setting, !GameSettings.Check(Setting));
    }


    /// <summary>
    /// While the object is inactive in the hierarchy, Selected is left unchanged and false is
    /// returned. For example, a base width of 0.05 becomes 0.1 when selected.
    /// </summary>
    public bool Select(bool b)
    {
        if (gameObject.activeInHierarchy)
        {
            Selected = b;
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i].startWidth = lines[i].endWidth = boxWidth * (Selected ? 2 : 1);
            }
            return Selected;
        }

        return false;
    }


    private void Awake()
    {
        label = GetComponentInChildren<TMP_Text>();
        lines = GetComponentsInChildren<LineRenderer>();
        if (lines.Length > 0)
        {
            // The first line's width serves as the base width for every line. With no lines it
            // stays 0.
            boxWidth = lines[0].startWidth;
        }
    }

    private void Update()
    {
        check.SetActive(GameSettings.Check(Setting));

        if (Selected)
        {
            label.color = Color.white;
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i].startColor = lines[i].endColor = Color.white;

            }
        }
        else
        {
            label.color = (p2Color ? PlayerColor.Player2Sprite : PlayerColor.Player1Sprite);
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i].startColor = lines[i].endColor = (p2Color ? PlayerColor.Player2 : PlayerColor.Player1);
            }
        }
    }

    private void OnDisable()
    {
        Selected = false;
    }


}
