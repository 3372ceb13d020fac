/*
 * Moves a selection through a flat list of ButtonPressable elements with either side's vertical
 * left stick, and presses the selected one when BUTTON_0 is released on either side. The list is
 * filled in Awake from the serialized buttons and can grow with AddButton. Start then selects the
 * first element whose Select(true) returns true and deselects the rest.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    [SerializeField] private MonoBehaviour[] buttons;

    private List<ButtonPressable> list = new List<ButtonPressable>();
    private int selected = -1;
    private bool leftHeld;
    private bool rightHeld;

    private void Awake()
    {
        // the scene's buttons first, then those handed over with AddButton
        foreach (MonoBehaviour b in buttons)
            list.Add((ButtonPressable)b);
    }

    private void Start()
    {
        SelectDefault();
    }

    public void AddButton(ButtonPressable b)
    {
        list.Add(b);
    }

    public void SelectDefault()
    {
        selected = -1;
        for (int i = 0; i < list.Count; i++)
        {
            if (selected < 0 && list[i].Select(true))
                selected = i;
            else
                list[i].Select(false);
        }
    }

    private void Update()
    {
        move(TileSelection.Push(TileSelection.Axis(ChessInput.Label.LEFT_Y, true), ref leftHeld));
        move(TileSelection.Push(TileSelection.Axis(ChessInput.Label.LEFT_Y, false), ref rightHeld));

        bool left = TileSelection.ButtonUp(ChessInput.Label.BUTTON_0, true);
        bool right = TileSelection.ButtonUp(ChessInput.Label.BUTTON_0, false);
        if ((left || right) && selected >= 0 && isActive(list[selected]))
            list[selected].ButtonPress();
    }

    private void move(int dir)
    {
        if (dir == 0 || list.Count == 0)
            return;
        // With nothing selected, the search starts just outside the list, so a positive step tries
        // index 0 first and a negative step tries the last index.
        int from = selected >= 0 ? selected : (dir > 0 ? -1 : list.Count);
        for (int n = 1; n <= list.Count; n++)
        {
            // Wraps both ways: with 5 items, from 0 with dir -1, (-1 % 5 + 5) % 5 gives 4; if no
            // element accepts Select(true), the selection stays as it was.
            int i = ((from + dir * n) % list.Count + list.Count) % list.Count;
            if (list[i].Select(true))
            {
                if (selected >= 0 && selected != i)
                    list[selected].Select(false);
                selected = i;
                return;
            }
        }
    }

    private bool isActive(ButtonPressable b)
    {
        return ((MonoBehaviour)b).gameObject.activeInHierarchy;
    }
}
