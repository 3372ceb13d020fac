/*
 * Shows one side's selected piece: a health bar, an experience bar, a copy of its sprite, its
 * name, and a vertical magic menu driven by TileSelection. SetPlayer binds a piece, subscribes to
 * its hit and xp events, and sets both bars at once. Later changes animate through hpAdjust and
 * xpAdjust. ShowMagicMenu builds a column of tiles. Highlighting a tile updates the help text and
 * raises onMagicSelect, and pressing one raises onMagic with its id. Choosing Revive also listens
 * to KillCounter.onRevive, so that an empty revive choice reopens the menu.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class PlayerUI : MonoBehaviour
{
    /// <summary>
    /// Duration in seconds of both the health and the xp bar animations.
    /// </summary>
    private const float HP_ADJUST_TIME = 0.2f;

    [SerializeField] private Transform border;
    [SerializeField] private Transform fill;
    [SerializeField] private Transform fillXp;
    [SerializeField] private GameObject sprite;
    [SerializeField] private ParticleSystem breakaway;
    [SerializeField] private bool left;
    [SerializeField] private HelpText helpText;

    private GameObject spriteCopy;

    /// <summary>
    /// Working copies of the two bars' scales; only their y component is ever written in this
    /// class.
    /// </summary>
    private Vector3 fillScale;
    private Vector3 fillXpScale;

    private ArenaPlayer player;
    private Vector3 breakawayPos = Vector3.zero;

    /// <summary>
    /// True while a health animation runs; Update then draws the lines in the lighter sprite
    /// colour.
    /// </summary>
    private bool hitTime;

    private Tile[,] tiles;
    [SerializeField] private Tile tilePF;

    private TileSelection tileSelection;

    public delegate void PlaySFXClipHandler(AudioClipPlayer.SFX_ID id);

    public static event PlaySFXClipHandler OnSFX;

    public delegate void onMagicHandler(ArenaPlayer.MAGIC magic);

    public event onMagicHandler onMagic;

    public delegate void onMagicSelectHandler(ArenaPlayer.MAGIC magic, int index);

    public event onMagicSelectHandler onMagicSelect;

    private Coroutine hpAdjustCR;
    private Coroutine xpAdjustCR;
    [SerializeField] private TMP_Text msg;

    private void Awake()
    {
        tileSelection = GetComponent<TileSelection>();
    }

    private void Start()
    {
        breakawayPos = breakaway.transform.localPosition;
        tileSelection.SetCursorActive(false);
        // The left panel listens to controller 1 and the right panel to controller 2.
        tileSelection.ActiveController = left ? 1 : 2;
        var col = left ? PlayerColor.Player1 : PlayerColor.Player2;
        var lines = GetComponentsInChildren<LineRenderer>();
        foreach (var line in lines)
            line.startColor = line.endColor = col;
        if (!left)
            fillXp.localPosition = new Vector3(-fillXp.localPosition.x, fillXp.localPosition.y, fillXp.localPosition.z);
    }

    private void OnEnable()
    {
        tileSelection.onPress += Tiles_onPress;
        tileSelection.onMove += TileSelection_onMove;
        Board.OnBattle += Board_OnBattle;
        Arena.OnBattle += Arena_OnBattle;
    }

    private void Board_OnBattle(ArenaPlayer p1, ArenaPlayer p2)
    {
        msg.text = "";
        border.gameObject.SetActive(false);
        fillXp.gameObject.SetActive(false);
    }

    private void Arena_OnBattle(ArenaPlayer p1, ArenaPlayer p2)
    {
        border.gameObject.SetActive(true);
        fillXp.gameObject.SetActive(true);
    }

    private void OnDisable()
    {
        tileSelection.onPress -= Tiles_onPress;
        tileSelection.onMove -= TileSelection_onMove;
        Board.OnBattle -= Board_OnBattle;
        Arena.OnBattle -= Arena_OnBattle;
        KillCounter.onRevive -= KillCounter_onRevive;
    }

    /// <summary>
    /// Recolours every child LineRenderer each frame, so hue changes from PlayerColor.CycleColor
    /// show at once; nothing is recoloured until a piece has been set.
    /// </summary>
    private void Update()
    {
        if (player)
        {
            var col = left ? PlayerColor.Player1 : PlayerColor.Player2;
            if (hitTime)
                col = left ? PlayerColor.Player1Sprite : PlayerColor.Player2Sprite;
            var lines = GetComponentsInChildren<LineRenderer>();
            foreach (var line in lines)
                line.startColor = line.endColor = col;
            msg.color = left ? PlayerColor.Player1Sprite : PlayerColor.Player2Sprite;
        }
    }

    public void ShowMagicMenu()
    {
        if (player && player.Magic.Length != 0)
        {
            // Rows: index 0 is Move, 1 to Magic.Length are the piece's powers in order with their
            // remaining counts, and the last index is Cancel. For example, two powers give four
            // rows at local y 3.5, 2.5, 1.5 and 0.5. Only one column is used, placed left or right
            // by the piece's side.
            tiles = new Tile[1, player.Magic.Length + 2];
            tiles[0, 0] = Instantiate(tilePF, transform);
            tiles[0, 0].transform.localPosition = new Vector2(player.Left ? -0.75f : 0.75f, 3.5f);
            tiles[0, 0].SetOdd(!player.Left);
            tiles[0, 0].SetMagic(ArenaPlayer.MAGIC.Move, 0, player);
            for (var x = 1; x <= player.Magic.Length; x++)
            {
                tiles[0, x] = Instantiate(tilePF, transform);
                tiles[0, x].transform.localPosition = new Vector2(player.Left ? -0.75f : 0.75f, 3.5f - x);
                tiles[0, x].SetOdd(!player.Left);
                tiles[0, x].SetMagic(player.Magic[x - 1].Id, player.MagicCount[x - 1], player);
            }

            tiles[0, player.Magic.Length + 1] = Instantiate(tilePF, transform);
            tiles[0, player.Magic.Length + 1].transform.localPosition =
                new Vector2(player.Left ? -0.75f : 0.75f, 3.5f - (player.Magic.Length + 1));
            tiles[0, player.Magic.Length + 1].SetOdd(!player.Left);
            tiles[0, player.Magic.Length + 1].SetMagic(ArenaPlayer.MAGIC.Cancel, 0, player);
            tileSelection.StartSelection(tiles);
            tileSelection.SetCursorActive(true);
            if (onMagicSelect != null) onMagicSelect(ArenaPlayer.MAGIC.Move, 0);
            helpText.SetText("MOVE " + player.PieceName, left);
        }
    }

    /// <summary>
    /// Activates the panel only for a non-null piece, and destroys any open menu tiles first.
    /// Rebinding happens only when the piece differs from the current one. Calling again with the
    /// same piece just closes the menu, leaving the bars, sprite copy and name (including showName)
    /// as they were.
    /// </summary>
    public void SetPlayer(ArenaPlayer p, bool showName = true)
    {
        gameObject.SetActive(p);
        if (p)
        {
            if (tiles != null)
            {
                tileSelection.SetCursorActive(false);
                for (var x = 0; x < tiles.GetLength(0); x++)
                for (var y = 0; y < tiles.GetLength(1); y++)
                    Destroy(tiles[x, y].gameObject);
            }

            tiles = null;
            if (!player || player != p)
            {
                // Stopping coroutines here ends any bar animation for the previous piece before
                // its values are overwritten.
                StopAllCoroutines();
                gameObject.SetActive(true);
                if (spriteCopy)
                    Destroy(spriteCopy);
                if (player != null)
                {
                    player.OnHit -= Player_OnHit;
                    player.OnXp -= Player_OnXp;
                }

                player = p;
                player.OnHit += Player_OnHit;
                player.OnXp += Player_OnXp;
                spriteCopy = Instantiate(player.Sprite.gameObject, sprite.transform);
                // The bars jump straight to the new piece's ratios; for example, Hp 3 of MaxHp 4
                // gives a fill height of 0.75. With a MaxXp of 0 or less, the xp bar is emptied
                // instead of dividing.
                fillScale.y = player.Hp / (float)player.MaxHp;
                fill.localScale = fillScale;
                if (player.MaxXp > 0)
                {
                    fillXpScale.y = player.Xp / (float)player.MaxXp;
                    fillXp.localScale = fillXpScale;
                }
                else
                {
                    fillXpScale.y = 0;
                    fillXp.localScale = fillXpScale;
                }

                if (showName)
                    msg.text = player.PieceName;
                else
                    msg.text = "";
            }
        }
    }

    /// <summary>
    /// y is the highlighted row: 0 is Move, 1 to Magic.Length map to Magic[y - 1], and anything
    /// above is Cancel; onMagicSelect receives the row as its index.
    /// </summary>
    private void TileSelection_onMove(int id, int x, int y)
    {
        if (OnSFX != null) OnSFX(AudioClipPlayer.SFX_ID.UI_Move);
        if (y == 0)
        {
            if (onMagicSelect != null) onMagicSelect(ArenaPlayer.MAGIC.Move, y);
            helpText.SetText("MOVE " + player.PieceName, left);
        }
        else if (y <= player.Magic.Length)
        {
            if (onMagicSelect != null) onMagicSelect(player.Magic[y - 1].Id, y);
            helpText.SetText(player.Magic[y - 1].HelpText, left);
        }
        else
        {
            if (onMagicSelect != null) onMagicSelect(ArenaPlayer.MAGIC.Cancel, y);
            helpText.SetText("cancel action", left);
        }
    }

    /// <summary>
    /// Uses the same row mapping as TileSelection_onMove. Subscribing to onRevive right after
    /// raising onMagic still catches the result, because KillCounter raises onRevive only after its
    /// two swing coroutines have run.
    /// </summary>
    private void Tiles_onPress(int id, int x, int y)
    {
        if (y == 0)
        {
            if (onMagic != null) onMagic(ArenaPlayer.MAGIC.Move);
        }
        else if (y <= player.Magic.Length)
        {
            if (onMagic != null) onMagic(player.Magic[y - 1].Id);
            if (player.Magic[y - 1].Id == ArenaPlayer.MAGIC.Revive)
                KillCounter.onRevive += KillCounter_onRevive;
        }
        else
        {
            if (onMagic != null) onMagic(ArenaPlayer.MAGIC.Cancel);
        }
    }

    private void Player_OnXp()
    {
        // Restarting from the bar's current height keeps the animation smooth when events arrive
        // faster than HP_ADJUST_TIME.
        if (xpAdjustCR != null) StopCoroutine(xpAdjustCR);
        xpAdjustCR = StartCoroutine(xpAdjust());
    }

    private void Player_OnHit()
    {
        if (hpAdjustCR != null) StopCoroutine(hpAdjustCR);
        hpAdjustCR = StartCoroutine(hpAdjust());
    }

    /// <summary>
    /// Animates the health bar from its current height to Hp / MaxHp. When health drops, the
    /// breakaway particles play in the piece's colour and follow the top of the bar at local y
    /// fillScale.y * 2 - 1, so a full bar puts them at 1 and an empty one at -1.
    /// </summary>
    private IEnumerator hpAdjust()
    {
        hitTime = true;
        var current = fill.localScale.y;
        var target = player.Hp / (float)player.MaxHp;
        var t = 0f;
        if (target < current)
        {
            breakawayPos.y = fillScale.y * 2 - 1;
            breakaway.transform.localPosition = breakawayPos;
            var m = breakaway.main;
            m.startColor = player.Left ? PlayerColor.Player1Sprite : PlayerColor.Player2Sprite;
            breakaway.Play();
        }

        while (t < HP_ADJUST_TIME)
        {
            fillScale.y = Mathf.Lerp(current, target, t / HP_ADJUST_TIME);
            fill.localScale = fillScale;
            breakawayPos.y = fillScale.y * 2 - 1;
            breakaway.transform.localPosition = breakawayPos;
            t += Time.deltaTime;
            yield return null;
        }

        // The loop can stop short of target, so it is assigned afterwards; for example, going from
        // 1 to 0.5 with 0.1 s frames, the loop draws 1 and then 0.75, and this line sets 0.5.
        fillScale.y = target;
        fill.localScale = fillScale;
        breakaway.Stop();
        hitTime = false;
        hpAdjustCR = null;
    }

    /// <summary>
    /// Same animation for the xp bar, with the ratio capped at 1 so surplus xp cannot overfill it;
    /// pieces with a MaxXp of 0 or less leave the bar untouched.
    /// </summary>
    private IEnumerator xpAdjust()
    {
        if (player.MaxXp > 0)
        {
            var current = fillXp.localScale.y;
            var target = Mathf.Min(player.Xp / (float)player.MaxXp, 1);
            var t = 0f;
            while (t < HP_ADJUST_TIME)
            {
                fillXpScale.y = Mathf.Lerp(current, target, t / HP_ADJUST_TIME);
                fillXp.localScale = fillXpScale;
                t += Time.deltaTime;
                yield return null;
            }

            fillXpScale.y = target;
            fillXp.localScale = fillXpScale;
        }

        yield return null;
        xpAdjustCR = null;
    }

    /// <summary>
    /// A null piece from the kill counter means nothing was revived, so the panel is shown again,
    /// the menu is rebuilt for the same piece, and this one-shot listener is removed; a real piece
    /// leaves the listener in place.
    /// </summary>
    private void KillCounter_onRevive(ArenaPlayer pl)
    {
        if (!pl)
        {
            gameObject.SetActive(true);
            ShowMagicMenu();
            KillCounter.onRevive -= KillCounter_onRevive;
        }
    }
}
