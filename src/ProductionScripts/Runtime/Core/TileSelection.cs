/*
 * Moves a cursor over a grid of tiles by stick input and reports steps and presses through events.
 * StartSelection supplies the grid and SetCursorActive turns reading on or off. While reading is
 * on, Update turns each push of the left-stick axes into one wrapped step, puts the cursor over
 * that tile and raises onMove. A release of BUTTON_0 raises onPress. Both events carry
 * ActiveController and the cursor coordinates.
 */
using UnityEngine;

public class TileSelection : MonoBehaviour
{
    /// <summary>
    /// A value of 1 passes true as the left argument to ChessInput, and any other value passes
    /// false.
    /// </summary>
    public int ActiveController;

    public delegate void TileHandler(int id, int x, int y);

    public event TileHandler onPress;
    public event TileHandler onMove;

    [SerializeField] private LineRenderer cursor;

    private Tile[,] tiles;
    private int x;
    private int y;
    private bool cursorActive;
    private int activeFrame = -1;
    private bool xHeld;
    private bool yHeld;

    private void Awake()
    {
        if (cursor && !cursorActive)
            cursor.gameObject.SetActive(false);
    }

    public void StartSelection(Tile[,] t)
    {
        tiles = t;
        SetCursorPosition(0, 0);
    }

    public void SetCursorActive(bool b)
    {
        if (b)
        {
            // the frame that turns the cursor on is not read: its press belongs to whoever turned it on
            activeFrame = Time.frameCount;
            // The latches are cleared only when turning on from off, so a stick already pushed at
            // that moment gives a step on the first frame that is read.
            if (!cursorActive)
                xHeld = yHeld = false;
        }
        cursorActive = b;
        if (cursor)
            cursor.gameObject.SetActive(b);
        placeCursor();
    }

    public void SetCursorPosition(int px, int py)
    {
        x = px;
        y = py;
        placeCursor();
    }

    private void Update()
    {
        if (!cursorActive || tiles == null || Time.frameCount == activeFrame)
            return;

        bool left = ActiveController == 1;
        int dx = Push(Axis(ChessInput.Label.LEFT_X, left), ref xHeld);
        int dy = Push(Axis(ChessInput.Label.LEFT_Y, left), ref yHeld);
        if (dx != 0 || dy != 0)
        {
            int w = tiles.GetLength(0);
            int h = tiles.GetLength(1);
            // C# % keeps the dividend's sign, hence the + w: x 0, dx -1 and w 8 give (-1 + 8) % 8
            // = 7, the far edge.
            x = ((x + dx) % w + w) % w;
            y = ((y + dy) % h + h) % h;
            placeCursor();
            if (onMove != null) onMove(ActiveController, x, y);
        }
        else
        {
            placeCursor();
        }

        // Checked again because an onMove handler may have turned the cursor off.
        if (cursorActive && ButtonUp(ChessInput.Label.BUTTON_0, left))
        {
            if (onPress != null) onPress(ActiveController, x, y);
        }
    }

    internal static int Push(float value, ref bool held)
    {
        // one step per push: the value has to come back under half way before the next one
        if (Mathf.Abs(value) < 0.5f)
            held = false;
        else if (Mathf.Abs(value) > 0.5f && !held)
        {
            held = true;
            return value > 0 ? 1 : -1;
        }
        return 0;
    }

    private void placeCursor()
    {
        if (!cursor || tiles == null)
            return;
        // Out-of-range coordinates or a missing tile leave the cursor object where it was, while x
        // and y keep the values they were given.
        if (x < 0 || y < 0 || x >= tiles.GetLength(0) || y >= tiles.GetLength(1) || !tiles[x, y])
            return;
        cursor.transform.position = tiles[x, y].transform.position;
    }

    internal static float Axis(ChessInput.Label label, bool left)
    {
        try
        {
            return ChessInput.GetAxis(label, left);
        }
        catch (System.ArgumentException)
        {
            return 0;
        }
    }

    internal static bool Button(ChessInput.Label label, bool left)
    {
        try
        {
            return ChessInput.GetButton(label, left);
        }
        catch (System.ArgumentException)
        {
            return false;
        }
    }

    internal static bool ButtonUp(ChessInput.Label label, bool left)
    {
        try
        {
            return ChessInput.GetButtonUp(label, left);
        }
        catch (System.ArgumentException)
        {
            return false;
        }
    }
}
