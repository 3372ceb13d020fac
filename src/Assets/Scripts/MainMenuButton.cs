/*
 * A selectable menu button. Its settings (Action, Scene, AI flags, Data) are read by MainMenu when
 * the static OnClick event is raised. ButtonPress raises the event and Select changes the
 * highlight, but each does so only while the object is active in the hierarchy. Every frame,
 * Update recolours the label and the box from the selection state and the current player colours.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuButton : MonoBehaviour, ButtonPressable
{
    public delegate void OnClickHandler(MainMenuButton btn);
    public static event OnClickHandler OnClick;

    public MainMenu.MenuAction Action;

    public string Scene;

    public bool LeftAI;

    public bool RightAI;

    /// <summary>
    /// Data holds the numbers for the action, for example the width, height and mode of a
    /// resolution, or the quality index in x.
    /// </summary>
    public Vector3Int Data;

    public bool p2Color;

    /// <summary>
    /// Text stored by SetText; Awake copies it into the label only when it is non-empty.
    /// </summary>
    private string labelText;

    private TMP_Text label;
    private LineRenderer box;

    public bool Selected;

    private float boxWidth;

    private void Awake()
    {
        label = GetComponentInChildren<TMP_Text>();
        if (labelText != null && labelText.Length > 0)
        {
            label.text = labelText;
        }
        box = GetComponentInChildren<LineRenderer>();
        // The box's original width is remembered so that selecting can double it and deselecting
        // can return to it.
        boxWidth = box.startWidth;
    }

    private void Update()
    {
        if (Selected)
        {
            label.color = Color.white;
            box.startColor = box.endColor = Color.white;
        }
        else
        {
            label.color = p2Color ? PlayerColor.Player2Sprite : PlayerColor.Player1Sprite;
            box.startColor = box.endColor = (p2Color ? PlayerColor.Player2 : PlayerColor.Player1);
        }
    }

    public void ButtonPress()
    {
        // Inactive buttons never raise the event, so buttons in hidden menus cannot be triggered.
        if(gameObject.activeInHierarchy && OnClick != null) OnClick(this);
    }

    public bool Select(bool b)
    {
        if(gameObject.activeInHierarchy)
        {
            Selected = b;

            // A selected box is drawn at twice its original width.
            box.startWidth = box.endWidth = boxWidth * (Selected ? 2 : 1);

            return Selected;
        }
        else
        {
            // An inactive button refuses the selection and reports false.
            return false;
        }
    }

    public void SetText(string s)
    {
        labelText = s;
    }

    private void OnDisable()
    {
        // A hidden button loses its selected state, so it shows as unselected when its menu
        // reappears.
        Selected = false;
    }
}
