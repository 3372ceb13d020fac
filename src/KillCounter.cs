/*
 * Keeps a two-by-eight grid of defeated pieces for one side of the board and lets a player pick
 * one from it. The side comes from the sign of the object's own x position: negative means the
 * left player and controller 1, positive means the right player and controller 2. Pieces arrive
 * through board, arena and controller events and are parked as children of tiles in a drawer. A
 * revive or player request swings the panel in and hands the tiles to TileSelection. A press
 * swings it back, announces the chosen piece through onRevive and onArenaSelect, then clears its
 * slot.
 */
using System.Collections;
using UnityEngine;

public class KillCounter : MonoBehaviour
{
    /// <summary>
    /// Number of occupied slots in pieces; it decides whether the drawer stays shown after a battle
    /// or a selection.
    /// </summary>
    private int kills;

    [SerializeField] private int iconHight = 1;

    [SerializeField] private Transform drawer;

    [SerializeField] private Tile tilePF;

    private Tile[,] tiles;

    private ArenaPlayer[,] pieces;

    private TileSelection tileSelection;

    [SerializeField] private PlayerUI playerUI;

    /// <summary>
    /// Y angle the panel rests at when idle, 70 on the right side and -70 on the left; both swing
    /// coroutines lerp between this and 0.
    /// </summary>
    private float startRotation;

    [SerializeField] private bool arenaMode;

    public delegate void PlaySFXClipHandler(AudioClipPlayer.SFX_ID id);

    public static event PlaySFXClipHandler OnSFX;

    public delegate void onReviveHandler(ArenaPlayer pl);

    public static event onReviveHandler onRevive;

    public delegate void onArenaSelectHandler(ArenaPlayer pl);

    public static event onArenaSelectHandler onArenaSelect;

    public delegate void onReviveSelectHandler(ArenaPlayer pl, int x, int y);

    /// <summary>
    /// Instance event, unlike the static ones above, raised with the highlighted slot's piece (null
    /// for an empty slot) and its grid position.
    /// </summary>
    public event onReviveSelectHandler onReviveSelect;

    private void Awake()
    {
        tileSelection = GetComponent<TileSelection>();
    }

    private void Start()
    {
        drawer.gameObject.SetActive(false);
        tileSelection.SetCursorActive(false);
        tileSelection.ActiveController = transform.position.x > 0 ? 2 : 1;
        startRotation = transform.position.x > 0 ? 70 : -70;
        transform.rotation = Quaternion.Euler(0, startRotation, 0);
        // Both arrays are indexed [column, row], 2 columns by 8 rows; tile (x, y) sits at local (x
        // - 3.5, 3.5 - y), so column 0 is at -3.5, column 1 at -2.5, and rows run from 3.5 down to
        // -3.5.
        pieces = new ArenaPlayer[2, 8];
        tiles = new Tile[2, 8];
        for (var x = 0; x < 2; x++)
        for (var y = 0; y < 8; y++)
        {
            tiles[x, y] = Instantiate(tilePF, drawer.transform);
            tiles[x, y].transform.localPosition = new Vector2(x - 3.5f, 3.5f - y);
            tiles[x, y].SetOdd(transform.position.x > 0);
        }
    }

    private void OnEnable()
    {
        Board.OnBattle += Board_OnBattle;
        Board.OnGameOver += Board_OnGameOver;
        Board.OnDead += Board_OnDeadPlayer;
        Arena.OnBattle += Arena_OnBattle;
        ArenaController.OnAdd += ArenaController_OnAdd;
        ArenaController.OnPlayerRequest += ArenaController_OnPlayerRequest;
        playerUI.onMagic += UI_onMagic;
    }

    private void ArenaController_OnPlayerRequest(bool left)
    {
        // Only the counter on the requested side responds: left true matches a counter with
        // negative x, left false one with positive x, and a counter at exactly x = 0 matches
        // neither.
        if (left && transform.position.x < 0 || !left && transform.position.x > 0)
            StartCoroutine(activateSelection(0.1f));
    }

    private void Board_OnGameOver()
    {
        drawer.gameObject.SetActive(false);
    }

    private void UI_onMagic(ArenaPlayer.MAGIC magic)
    {
        if (magic == ArenaPlayer.MAGIC.Revive)
            StartCoroutine(activateSelection(0.1f));
    }

    /// <summary>
    /// Turns the panel from startRotation to 0 over time seconds and only then subscribes to
    /// selection input, so presses during the swing are not handled; the first highlight is always
    /// reported as slot (0, 0), whatever it holds.
    /// </summary>
    private IEnumerator activateSelection(float time)
    {
        drawer.gameObject.SetActive(true);
        var t = 0f;
        var currentRot = 0f;
        while (t < time)
        {
            t += Time.deltaTime;
            // With time 0.1 and a 0.05 s frame, the first step gives t/time = 0.5, so a right-side
            // panel sits at 35 degrees; the last step can pass 1, which Mathf.Lerp clamps to the
            // end angle of 0.
            currentRot = Mathf.Lerp(startRotation, 0, t / time);
            transform.rotation = Quaternion.Euler(0, currentRot, 0);
            yield return null;
        }

        tileSelection.SetCursorActive(true);
        tileSelection.StartSelection(tiles);
        tileSelection.onPress += Tiles_onPress;
        tileSelection.onMove += TileSelection_onMove;
        if (onReviveSelect != null) onReviveSelect(pieces[0, 0], 0, 0);
    }

    private void OnDisable()
    {
        Board.OnBattle -= Board_OnBattle;
        Board.OnGameOver -= Board_OnGameOver;
        Arena.OnBattle -= Arena_OnBattle;
        Board.OnDead -= Board_OnDeadPlayer;
        ArenaController.OnAdd -= ArenaController_OnAdd;
        ArenaController.OnPlayerRequest -= ArenaController_OnPlayerRequest;
        playerUI.onMagic -= UI_onMagic;
        // Removing the selection handlers here also covers a selection still open when the
        // component is disabled.
        tileSelection.onPress -= Tiles_onPress;
        tileSelection.onMove -= TileSelection_onMove;
    }

    private void Board_OnBattle(ArenaPlayer p1, ArenaPlayer p2)
    {
        drawer.gameObject.SetActive(false);
    }

    private void Arena_OnBattle(ArenaPlayer winner, ArenaPlayer loser)
    {
        // Shows the drawer only if it already holds pieces; addPiece shows it anyway once it
        // places the loser.
        drawer.gameObject.SetActive(kills > 0);
        addPiece(loser);
    }

    private void ArenaController_OnAdd(ArenaPlayer ap)
    {
        drawer.gameObject.SetActive(true);
        addPiece(ap);
    }

    /// <summary>
    /// Summoned pieces are destroyed rather than kept. A non-summoned piece is stored only by the
    /// counter on its own side, in the first free slot found by scanning column 1 rows 0 to 7, then
    /// column 0. It is reparented to that tile, reset to the tile's origin, mirrored on x if it is
    /// a left piece, and tinted with its player's colour. When all 16 slots are full, nothing is
    /// done with it here.
    /// </summary>
    private void addPiece(ArenaPlayer loser)
    {
        if (!loser.Summon)
        {
            if (loser.Left && transform.position.x < 0 || !loser.Left && transform.position.x > 0)
            {
                print(loser);
                for (var x = 1; x >= 0; x--)
                for (var y = 0; y < 8; y++)
                    if (pieces[x, y] == null)
                    {
                        pieces[x, y] = loser;
                        loser.transform.parent = tiles[x, y].transform;
                        loser.transform.rotation = Quaternion.identity;
                        loser.transform.localPosition = Vector2.zero;
                        loser.transform.localRotation = Quaternion.identity;
                        loser.transform.localScale = loser.Left ? new Vector3(-1, 1, 1) : Vector3.one;
                        loser.Sprite.startColor = loser.Sprite.endColor =
                            loser.Left ? PlayerColor.Player1 : PlayerColor.Player2;
                        loser.SetHp(-1, false);
                        loser.gameObject.SetActive(true);
                        kills++;
                        drawer.gameObject.SetActive(true);
                        return;
                    }
            }
        }
        else
        {
            Destroy(loser.gameObject);
        }
    }

    private void Board_OnDeadPlayer(ArenaPlayer loser)
    {
        drawer.gameObject.SetActive(kills > 0);
        addPiece(loser);
    }

    private void TileSelection_onMove(int id, int x, int y)
    {
        if (OnSFX != null) OnSFX(AudioClipPlayer.SFX_ID.UI_Move);
        if (onReviveSelect != null) onReviveSelect(pieces[x, y], x, y);
    }

    /// <summary>
    /// In arena mode a press on an empty slot is ignored, so a piece must be chosen; otherwise any
    /// slot, even an empty one, ends the selection. Input is unsubscribed before the closing swing
    /// so a second press cannot start another one.
    /// </summary>
    private void Tiles_onPress(int id, int x, int y)
    {
        if (!arenaMode || pieces[x, y] != null)
        {
            tileSelection.onPress -= Tiles_onPress;
            tileSelection.onMove -= TileSelection_onMove;
            tileSelection.SetCursorActive(false);
            StartCoroutine(selectionMade(x, y, 0.1f));
        }
    }

    /// <summary>
    /// Swings the panel back out, then raises onRevive with the chosen piece (null for an empty
    /// slot) and, in arena mode, onArenaSelect. The piece is read before its slot is cleared so
    /// listeners receive it, and kills drops only when a piece was actually there.
    /// </summary>
    private IEnumerator selectionMade(int pieceX, int pieceY, float time)
    {
        var t = 0f;
        var currentRot = 0f;
        while (t < time)
        {
            t += Time.deltaTime;
            currentRot = Mathf.Lerp(0, startRotation, t / time);
            transform.rotation = Quaternion.Euler(0, currentRot, 0);
            yield return null;
        }

        if (onRevive != null) onRevive(pieces[pieceX, pieceY]);
        if (arenaMode && onArenaSelect != null) onArenaSelect(pieces[pieceX, pieceY]);
        if (pieces[pieceX, pieceY] != null) kills--;
        pieces[pieceX, pieceY] = null;
        drawer.gameObject.SetActive(kills > 0);
    }
}
