/*
 * Builds the 8x8 board of tiles from a prefab in Start and hands it to the TileSelection on the
 * same object with the cursor off. It raises the static OnFirstReady 0.1 s later. Each
 * Board.OnTurn puts the cursor on the turn's target, turns it on and raises OnReady a frame later.
 * The other methods forward to the tile at a coordinate, so they need Start to have run and x, y
 * in 0-7.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TileSet : MonoBehaviour
{
    public delegate void ReadyHandler(int x, int y);
    public delegate void FirstReadyHandler();

    public static event ReadyHandler OnReady;
    public static event FirstReadyHandler OnFirstReady;

    [SerializeField] private Tile tilePF;

    private Tile[,] tiles;
    private TileSelection tileSelection;

    private void Awake()
    {
        tileSelection = GetComponent<TileSelection>();
    }

    private void Start()
    {
        tiles = new Tile[8, 8];
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                tiles[x, y] = Instantiate(tilePF, transform);
                tiles[x, y].name = "Tile " + x + "," + y;
                // The board is centred on the object, with row 0 at the top: y 0 gives 3.5 and y 7
                // gives -3.5.
                tiles[x, y].transform.localPosition = new Vector3(x - 3.5f, 3.5f - y, 0);
                // (0,0) is even and (1,0) odd, which gives the checkerboard.
                tiles[x, y].SetOdd((x + y) % 2 == 1);
            }
        }
        tileSelection.StartSelection(tiles);
        tileSelection.SetCursorActive(false);
        StartCoroutine(firstReady());
    }

    private void OnEnable()
    {
        Board.OnTurn += Board_OnTurn;
    }

    private void OnDisable()
    {
        Board.OnTurn -= Board_OnTurn;
    }

    private IEnumerator firstReady()
    {
        yield return new WaitForSeconds(0.1f);
        if (OnFirstReady != null) OnFirstReady();
    }

    private void Board_OnTurn(bool left, Vector2Int target)
    {
        tileSelection.ActiveController = left ? 1 : 2;
        tileSelection.SetCursorPosition(target.x, target.y);
        // Turning the cursor on also makes TileSelection ignore input in this frame.
        tileSelection.SetCursorActive(true);
        StartCoroutine(ready(target.x, target.y));
    }

    // a frame later, so that every OnTurn handler has run first
    private IEnumerator ready(int x, int y)
    {
        yield return null;
        if (OnReady != null) OnReady(x, y);
    }

    public Vector3 GetPosition(int x, int y)
    {
        return tiles[x, y].transform.position;
    }

    public void HilightTiles(List<Vector2Int> list)
    {
        // Each of the 64 tiles is set, so any tile not in the list loses its highlight.
        for (int x = 0; x < 8; x++)
            for (int y = 0; y < 8; y++)
                tiles[x, y].SetHighlight(list.Contains(new Vector2Int(x, y)));
    }

    public void ClearHL()
    {
        for (int x = 0; x < 8; x++)
            for (int y = 0; y < 8; y++)
                tiles[x, y].SetHighlight(false);
    }

    public void MarkTile(int x, int y, Tile.Message m, string text)
    {
        tiles[x, y].Mark(m, text);
    }

    public void BlessTile(int x, int y)
    {
        tiles[x, y].Bless();
    }

    public bool Immune(int x, int y)
    {
        return tiles[x, y].Blessed;
    }
}
