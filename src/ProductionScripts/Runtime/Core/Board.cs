/*
 * Runs an 8×8 chess match in which pieces can cast magic and captures are settled by a separate
 * battle. The board lives in the pieces grid and is driven by tile-selection, player-panel, arena
 * and revive events. A press picks up a piece through pickUpPiece, which either highlights legal
 * squares or hides the cursor and opens the magic menu; tile input comes back through
 * reactivateTiles. Every move, spell or battle result ends in the turnOver coroutine, which
 * applies queued bonuses and ongoing effects and then passes the turn or starts cleanUp. GetAIMove
 * scores moves and spells through getAIMoveMagic and hands one of the best to a callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Board : MonoBehaviour
{
    /// <summary>
    /// One scored candidate action for the AI: a plain move, or a spell with its target square.
    /// Sorting a list of these puts the highest score first.
    /// </summary>
    public class AIMove : System.IComparable<AIMove>
    {
        public ArenaPlayer piece;
        /// <summary>
        /// Destination or target tile. For Archers and Revive it equals from, because those spells
        /// have no target tile.
        /// </summary>
        public Vector2Int move;
        public Vector2Int from;
        /// <summary>
        /// Null when the piece has no spells, so the caller can move it directly. Move when the
        /// piece has spells, so the caller must still pick Move from its magic menu.
        /// </summary>
        public ArenaPlayer.MAGIC magic;
        public ArenaPlayer reviveTarget;
        /// <summary>
        /// Always assigned whole numbers by getAIMoveMagic, although the field is a float.
        /// </summary>
        public float score;

        public AIMove(ArenaPlayer p, Vector2Int m, Vector2Int f, ArenaPlayer.MAGIC mg, ArenaPlayer rt, float s)
        {
            piece = p;
            move = m;
            from = f;
            magic = mg;
            reviveTarget = rt;
            score = s;
        }

        /// <summary>
        /// Returns a positive value when other scores higher, so List.Sort orders moves from best
        /// to worst. Differences below half a point round to zero and count as a tie; for example 7
        /// against 6 gives 1 and puts the 7 first.
        /// </summary>
        public int CompareTo(AIMove other)
        {
            return Mathf.RoundToInt(other.score - score);
        }

        /// <summary>
        /// Produces "score&gt; name magic from move", with the revive target's name appended when
        /// there is one. GetAIMove prints this for the chosen move.
        /// </summary>
        public override string ToString()
        {
            if (reviveTarget)
                return score + "> " + piece.PieceName + " " + magic.ToString() + " " + from.ToString() + " " + move.ToString() + " " + reviveTarget.PieceName;
            return score + "> " + piece.PieceName + " " + magic.ToString() + " " + from.ToString() + " " + move.ToString();
        }
    }

    public delegate void PlaySFXClipHandler(AudioClipPlayer.SFX_ID id);
    public delegate void BattleHandler(ArenaPlayer p1, ArenaPlayer p2);
    public delegate void DeadPlayerHandler(ArenaPlayer loser);
    public delegate void GameOverHandler();
    /// <summary>
    /// left is true when the new turn belongs to the left side. cursortarget is that side's king
    /// square, taken from king1Location or king2Location.
    /// </summary>
    public delegate void TurnHandler(bool left, Vector2Int cursortarget);

    /// <summary>
    /// These events are static, so every listener hears every Board. Each raise is guarded by a
    /// null check because an event with no subscribers is null.
    /// </summary>
    public static event PlaySFXClipHandler  OnSFX;
    public static event BattleHandler       OnBattle;
    public static event DeadPlayerHandler   OnDead;
    public static event TurnHandler         OnTurn;
    public static event GameOverHandler     OnGameOver;

    [SerializeField]
    private ParticleSystem              splodeBig;
    [SerializeField]
    private ParticleSystem              levelUp;
    [SerializeField]
    private TileSet                     tiles;
    [SerializeField]
    private TileSelection               tileSelection;
    [SerializeField]
    private ArenaPlayer                 pf_Pawn;
    [SerializeField]
    private ArenaPlayer                 pf_King;
    [SerializeField]
    private ArenaPlayer                 pf_Queen;
    [SerializeField]
    private ArenaPlayer                 pf_Bishop;
    [SerializeField]
    private ArenaPlayer                 pf_Knight;
    [SerializeField]
    private ArenaPlayer                 pf_Rook;
    [SerializeField]
    private ArenaPlayer                 pf_Demon;
    [SerializeField]
    private Text                        leftTimerText;
    [SerializeField]
    private Text                        rightTimerText;
    [SerializeField]
    private PlayerUI[]                  playerUI;
    [SerializeField]
    private HelpText                    helpText;

    /// <summary>
    /// Board grid indexed [x, y]. x runs from the left side's back rank (0) to the right side's
    /// back rank (7), and y is the file. A picked-up piece is held in activePiece and may be absent
    /// from this grid while it hovers.
    /// </summary>
    private ArenaPlayer[,]              pieces;
    private ArenaPlayer                 activePiece;
    /// <summary>
    /// Square where the left-side fighter is put back if it wins the current battle. Arena_OnBattle
    /// reads it, and contestedRight plays the same role for the right side.
    /// </summary>
    private Vector2Int                  contestedLeft;
    private Vector2Int                  contestedRight;
    /// <summary>
    /// Origin square of activePiece. A press on this square cancels the action, and spells and the
    /// timeout put the piece back here.
    /// </summary>
    private int                         pickUpX;
    private int                         pickUpY;
    /// <summary>
    /// True while it is the left side's turn. turnOver and the timeout in Update flip it.
    /// </summary>
    private bool                        leftTurn = true;
    /// <summary>
    /// Seconds allowed per turn. timer is reset to this value after a move, a battle and each turn
    /// change.
    /// </summary>
    private float                       maxTimer = 20.0f;
    private float                       timer;
    private List<Vector2Int>            validPlacement;
    /// <summary>
    /// Static, so it is shared by all boards. The countdown and its text in Update only run while
    /// it is true.
    /// </summary>
    public  static bool                 timed;
    /// <summary>
    /// Both king squares are refreshed by every doLayout pass. They serve as OnTurn cursor targets
    /// and as the AI's distance target.
    /// </summary>
    private Vector2Int                  king1Location;
    private Vector2Int                  king2Location;
    private ArenaPlayer.MAGIC           activeMagic;
    /// <summary>
    /// Trap counts per tile and per placing side. Index 1 counts traps laid by the left side and
    /// index 0 traps laid by the right side. A piece only triggers the index laid by its enemy, so
    /// traps never hurt their own side.
    /// </summary>
    private int[,,]                     traps;
    private Coroutine                   layoutCr;
    /// <summary>
    /// Best piece to revive for each side: the fallen piece with the highest ReviveValue so far.
    /// Summons are never recorded here.
    /// </summary>
    private ArenaPlayer                 leftDead;
    private ArenaPlayer                 rightDead;
    /// <summary>
    /// Full rounds played. turnOver increments it each time the turn returns to the left side, and
    /// GetAIMove narrows its random pick as the count grows.
    /// </summary>
    private int                         turns = 0;
    /// <summary>
    /// Becomes true with the first ordinary capture. Together with GameSettings.Magic it decides
    /// whether the player panels are shown.
    /// </summary>
    private bool                        battled = false;
    /// <summary>
    /// True while a battle, the archers volley or end-of-turn resolution is running. While it is
    /// true the turn timer in Update does not count down.
    /// </summary>
    private bool                        turnResolving = false;
    /// <summary>
    /// Bonuses queued during a turn, keyed by piece. turnOver applies them and then clears both
    /// dictionaries, so repeated awards within one turn add up.
    /// </summary>
    private Dictionary<ArenaPlayer, int> xpBonus;
    private Dictionary<ArenaPlayer, int> hpBonus;
    private CameraShader                cameraShader;
    /// <summary>
    /// Time since the current piece was picked up. It drives the hover bob in Update and resets to
    /// zero when nothing is held.
    /// </summary>
    private float                       activePieceTime = 0.0f;
    /// <summary>
    /// XP queued per action: 1 for casting a spell, 2 for moving to a new square, 5 for winning a
    /// battle.
    /// </summary>
    private int                         magicUsedXp = 1;
    private int                         movedXp = 2;
    private int                         battledXp = 5;
    /// <summary>
    /// Saved ChessInput AI flags. StartBattle stores them before forcing both sides to AI for a
    /// battle, and Arena_OnBattle restores them.
    /// </summary>
    private bool                        leftAI = false;
    private bool                        rightAI = false;

    /// <summary>
    /// Creates the bonus dictionaries and hides both player panels. The board itself is built
    /// later, when the tile set reports it is first ready.
    /// </summary>
    private void Start()
    {
        cameraShader                = Camera.main.GetComponent<CameraShader>();
        hpBonus                     = new Dictionary<ArenaPlayer, int>();
        xpBonus                     = new Dictionary<ArenaPlayer, int>();
        playerUI[0].gameObject.SetActive(false);
        playerUI[1].gameObject.SetActive(false);
    }

    /// <summary>
    /// Allocates the 8×8 grid and the 8×8×2 trap counts before SetUpBoard fills them. The first
    /// OnTurn is raised only after that coroutine finishes.
    /// </summary>
    private void TileSet_OnFirstReady()
    {
        timer                       = maxTimer;
        pieces                      = new ArenaPlayer[8, 8];
        traps                       = new int[8, 8, 2];
        StartCoroutine(SetUpBoard());
    }

    /// <summary>
    /// Spawns the pieces in mirrored pairs with short pauses between them so they appear one after
    /// another. The left side sits on x 0 and 1. The right side is mirrored onto x 7 and 6 with
    /// FlipRight.
    /// </summary>
    IEnumerator SetUpBoard()
    {
        pieces[0, 0]                = Instantiate(pf_Rook, transform);
        pieces[0, 0].transform.position = tiles.GetPosition(0, 0);

        pieces[7, 7]                = Instantiate(pf_Rook, transform).FlipRight();
        pieces[7, 7].transform.position = tiles.GetPosition(7, 7);

        yield return new WaitForSeconds(0.05f);

        pieces[0, 1]                = Instantiate(pf_Knight, transform);
        pieces[0, 1].transform.position = tiles.GetPosition(0, 1);

        pieces[7, 6]                = Instantiate(pf_Knight, transform).FlipRight();
        pieces[7, 6].transform.position = tiles.GetPosition(7, 6);

        yield return new WaitForSeconds(0.05f);

        pieces[0, 2]                = Instantiate(pf_Bishop, transform);
        pieces[0, 2].transform.position = tiles.GetPosition(0, 2);

        pieces[7, 5]                = Instantiate(pf_Bishop, transform).FlipRight();
        pieces[7, 5].transform.position = tiles.GetPosition(7, 5);

        yield return new WaitForSeconds(0.05f);

        // Both queens sit on file 4 and both kings on file 3, so the two back ranks mirror each
        // other across the board rather than reversing.
        pieces[7, 4]                = Instantiate(pf_Queen, transform).FlipRight();
        pieces[7, 4].transform.position = tiles.GetPosition(7, 4);

        yield return new WaitForSeconds(0.05f);

        pieces[0, 4]                = Instantiate(pf_Queen, transform);
        pieces[0, 4].transform.position = tiles.GetPosition(0, 4);

        yield return new WaitForSeconds(0.05f);

        pieces[0, 5]                = Instantiate(pf_Bishop, transform);
        pieces[0, 5].transform.position = tiles.GetPosition(0, 5);

        pieces[7, 2]                = Instantiate(pf_Bishop, transform).FlipRight();
        pieces[7, 2].transform.position = tiles.GetPosition(7, 2);

        yield return new WaitForSeconds(0.05f);

        pieces[0, 6]                = Instantiate(pf_Knight, transform);
        pieces[0, 6].transform.position = tiles.GetPosition(0, 6);

        pieces[7, 1]                = Instantiate(pf_Knight, transform).FlipRight();
        pieces[7, 1].transform.position = tiles.GetPosition(7, 1);

        yield return new WaitForSeconds(0.05f);

        pieces[0, 7]                = Instantiate(pf_Rook, transform);
        pieces[0, 7].transform.position = tiles.GetPosition(0, 7);

        pieces[7, 0]                = Instantiate(pf_Rook, transform).FlipRight();
        pieces[7, 0].transform.position = tiles.GetPosition(7, 0);

        yield return new WaitForSeconds(0.05f);

        pieces[1, 0]                = Instantiate(pf_Pawn, transform);
        pieces[1, 0].transform.position = tiles.GetPosition(1, 0);

        pieces[6, 7]                = Instantiate(pf_Pawn, transform).FlipRight();
        pieces[6, 7].transform.position = tiles.GetPosition(6, 7);

        yield return new WaitForSeconds(0.05f);

        pieces[1, 1]                = Instantiate(pf_Pawn, transform);
        pieces[1, 1].transform.position = tiles.GetPosition(1, 1);

        pieces[6, 6]                = Instantiate(pf_Pawn, transform).FlipRight();
        pieces[6, 6].transform.position = tiles.GetPosition(6, 6);

        yield return new WaitForSeconds(0.05f);

        pieces[1, 2]                = Instantiate(pf_Pawn, transform);
        pieces[1, 2].transform.position = tiles.GetPosition(1, 2);

        pieces[6, 5]                = Instantiate(pf_Pawn, transform).FlipRight();
        pieces[6, 5].transform.position = tiles.GetPosition(6, 5);

        yield return new WaitForSeconds(0.05f);

        pieces[1, 3]                = Instantiate(pf_Pawn, transform);
        pieces[1, 3].transform.position = tiles.GetPosition(1, 3);

        pieces[6, 4]                = Instantiate(pf_Pawn, transform).FlipRight();
        pieces[6, 4].transform.position = tiles.GetPosition(6, 4);

        yield return new WaitForSeconds(0.05f);

        pieces[1, 4]                = Instantiate(pf_Pawn, transform);
        pieces[1, 4].transform.position = tiles.GetPosition(1, 4);

        pieces[6, 3]                = Instantiate(pf_Pawn, transform).FlipRight();
        pieces[6, 3].transform.position = tiles.GetPosition(6, 3);

        yield return new WaitForSeconds(0.05f);

        pieces[1, 5]                = Instantiate(pf_Pawn, transform);
        pieces[1, 5].transform.position = tiles.GetPosition(1, 5);

        pieces[6, 2]                = Instantiate(pf_Pawn, transform).FlipRight();
        pieces[6, 2].transform.position = tiles.GetPosition(6, 2);

        yield return new WaitForSeconds(0.05f);
                    
        pieces[1, 6]                = Instantiate(pf_Pawn, transform);
        pieces[1, 6].transform.position = tiles.GetPosition(1, 6);

        pieces[6, 1]                = Instantiate(pf_Pawn, transform).FlipRight();
        pieces[6, 1].transform.position = tiles.GetPosition(6, 1);

        yield return new WaitForSeconds(0.05f);

        pieces[1, 7]                = Instantiate(pf_Pawn, transform);
        pieces[1, 7].transform.position = tiles.GetPosition(1, 7);

        pieces[6, 0]                = Instantiate(pf_Pawn, transform).FlipRight();
        pieces[6, 0].transform.position = tiles.GetPosition(6, 0);

        // The kings are placed last, after a longer pause.
        yield return new WaitForSeconds(0.4f);

        pieces[0, 3]                = Instantiate(pf_King, transform);
        pieces[0, 3].transform.position = tiles.GetPosition(0, 3);

        pieces[7, 3]                = Instantiate(pf_King, transform).FlipRight();
        pieces[7, 3].transform.position = tiles.GetPosition(7, 3);

        yield return new WaitForSeconds(0.1f);

        // doLayout must run before OnTurn, because it scans the grid to find king1Location, which
        // the first OnTurn passes as the cursor target.
        doLayout();
        if(OnTurn != null)
        {
            OnTurn(true, king1Location);
        }
    }

    /// <summary>
    /// Subscribes to tile, arena, settings, panel and revive events. OnDisable removes exactly the
    /// same set. pickUpPiece and reactivateTiles also remove and re-add the two tile handlers
    /// around the magic menu.
    /// </summary>
    private void OnEnable()
    {
        TileSet.OnReady 		    += TileSet_OnReady;
        TileSet.OnFirstReady        += TileSet_OnFirstReady;

        tileSelection.onPress       += Tiles_onPress;
        tileSelection.onMove        += Tiles_onMove;
        Arena.OnBattle              += Arena_OnBattle;
        Settings.OnChange           += Settings_OnChange;

        playerUI[0].onMagic         += PlayerUI_onMagic;
        playerUI[1].onMagic         += PlayerUI_onMagic;
        playerUI[0].onMagicSelect   += PlayerUI_onMagicSelect;
        playerUI[1].onMagicSelect   += PlayerUI_onMagicSelect;
        KillCounter.onRevive        += KillCounter_onRevive;
    }

    /// <summary>
    /// Finishes a Revive cast once a fallen piece has been chosen. The caster goes back to its
    /// origin square, and the revived piece is queued its full MaxHp, uncursed, reparented to the
    /// board and dropped on the first empty square of its side. A null choice does nothing here.
    /// </summary>
    private void KillCounter_onRevive(ArenaPlayer pl)
    {
        if (pl)
        {
            // The caster is still held from pickUpPiece, so it has to be put back into the grid
            // before it is cleared.
            activePiece.useMagic(ArenaPlayer.MAGIC.Revive);
            activeMagic                 = ArenaPlayer.MAGIC.Move;
            pieces[pickUpX, pickUpY]    = activePiece;
            activePiece                 = null;
            // The HP is only queued here. turnOver adds it on top of the piece's current Hp in its
            // first pass.
            awardHp(pl, pl.MaxHp);
            pl.Cursed                   = false;
            pl.transform.parent         = transform;
            pl.transform.localPosition  = Vector3.zero;
            pl.transform.localRotation  = Quaternion.identity;

            // The left side scans from x 0 and y 0 upward, so the piece lands on the first free
            // square nearest the left back rank. The right side scans down from (7, 7).
            if(pl.Left)
            {
                for(int x = 0; x < 8; ++x)
                {
                    for (int y = 0; y < 8; ++y)
                    {
                        // Setting pl to null after the first placement makes the later iterations
                        // skip, so the piece is placed exactly once. The piece must be in the grid
                        // before playSplode, which reads its position from there.
                        if (pl && !pieces[x, y])
                        {
                            pieces[x, y] = pl;
                            doLayout();
                            playSplode(levelUp, x, y);
                            pl = null;
                            leftDead = null;
                        }
                    }
                }
            }
            else
            {
                for (int x = 7; x >= 0; --x)
                {
                    for (int y = 7; y >= 0; --y)
                    {
                        if (pl && !pieces[x, y])
                        {
                            pieces[x, y] = pl;
                            doLayout();
                            playSplode(levelUp, x, y);
                            pl = null;
                            rightDead = null;
                        }
                    }
                }
            }

            // Gives tile input back with the cursor hidden, undoing the unsubscribe in
            // pickUpPiece, and then resolves the turn.
            StartCoroutine(reactivateTiles(false));
            StartCoroutine(turnOver(0.5f, false, false));
        }
    }

    /// <summary>
    /// When a tile becomes ready, shows the panel for the piece on it. This only happens when
    /// nothing is held or when the piece belongs to the other side than the held one.
    /// </summary>
    private void TileSet_OnReady(int x, int y)
    {
        cameraShader.BoostIntensity(2.0f, 0.3f);
        if (pieces[x, y])
            if (activePiece == null || pieces[x, y].Left != activePiece.Left)
                setPlayerUI(pieces[x, y]);
    }

    /// <summary>
    /// A null piece clears both panels. Otherwise the piece is shown in the left (0) or right (1)
    /// panel by its side, but only when magic is enabled or a capture has already happened.
    /// </summary>
    private void setPlayerUI(ArenaPlayer piece)
    {
        if(!piece)
        {
            playerUI[0].SetPlayer(null, true);
            playerUI[1].SetPlayer(null, true);
            return;
        }
        if(GameSettings.Magic || battled)
            playerUI[piece.Left ? 0 : 1].SetPlayer(piece, true);
    }

    private void OnDisable()
    {
        TileSet.OnReady             -= TileSet_OnReady;
        TileSet.OnFirstReady        -= TileSet_OnFirstReady;
        tileSelection.onPress       -= Tiles_onPress;
        tileSelection.onMove        -= Tiles_onMove;
        Arena.OnBattle              -= Arena_OnBattle;
        Settings.OnChange           -= Settings_OnChange;
        playerUI[0].onMagic         -= PlayerUI_onMagic;
        playerUI[1].onMagic         -= PlayerUI_onMagic;
        playerUI[0].onMagicSelect   -= PlayerUI_onMagicSelect;
        playerUI[1].onMagicSelect   -= PlayerUI_onMagicSelect;
        KillCounter.onRevive        -= KillCounter_onRevive;
    }

    /// <summary>
    /// Receives the arena's result. The winner goes onto the contested square recorded for its
    /// side, and a non-summoned loser becomes a revive candidate. A king loss decides the match.
    /// For a normal capture both contested squares hold the target square, so either winner ends up
    /// there.
    /// </summary>
    private void Arena_OnBattle(ArenaPlayer winner, ArenaPlayer loser)
    {
        // Undoes the override in StartBattle, which forced both sides to AI control for the
        // battle.
        if(GameSettings.AIBattles)
        {
            ChessInput.LeftAI   = leftAI;
            ChessInput.RightAI  = rightAI;
        }

        bool    leftWin         = false;
        bool    rightWin        = false;
        timer                   = maxTimer;

        if (winner)
        {
            // A summoned winner is left with zero HP, so it is placed on the board and then
            // dispelled in turnOver's death pass, leaving the square empty.
            if (winner.Summon)
            {
                winner.SetHp(0, false);
            }
            awardXp(winner, battledXp);
            winner.transform.parent = transform;
            // After a Project cast the attacker's contested square is its own origin, set in
            // pickUpPiece, so a winning caster returns home while a winning target stays on its
            // own square.
            if (winner.Left)
            {
                pieces[contestedLeft.x, contestedLeft.y] = winner;
            }
            else
            {
                pieces[contestedRight.x, contestedRight.y] = winner;
            }
        }
        // A summoned loser is skipped here, so it never becomes a revive candidate and never ends
        // the game.
        if (loser && !loser.Summon)
        {
            if (loser.Left)
            {
                if (!leftDead || leftDead.ReviveValue < loser.ReviveValue)
                {
                    leftDead = loser;
                }
            }
            else
            {
                if (!rightDead || rightDead.ReviveValue < loser.ReviveValue)
                {
                    rightDead = loser;
                }
            }
            // Losing the right king wins the match for the left side, and losing the left king
            // wins it for the right side.
            leftWin = loser.King && loser.Left == false;
            rightWin = loser.King && loser.Left;
        }
        doLayout();
        // Passes the flags on to turnOver, whose death pass can also set them, and waits one
        // second before resolving.
        StartCoroutine(turnOver(1.0f, leftWin, rightWin));
    }

    /// <summary>
    /// Loads the "ManualPrompt" scene asynchronously and yields once per frame until loading is
    /// done.
    /// </summary>
    IEnumerator demoOver()
    {
        var asyncLoad = SceneManager.LoadSceneAsync("ManualPrompt");
        while (!asyncLoad.isDone)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Runs after a win. First it destroys every piece of the losing side with a burst effect.
    /// After five seconds it destroys whatever remains and raises OnGameOver. left is true when the
    /// left side won.
    /// </summary>
    IEnumerator cleanUp(bool left, bool right)
    {
        for (int y = 0; y < 8; ++y)
            for (int x = 0; x < 8; ++x)
                if (pieces[x, y])
                {
                    if ((left && !pieces[x, y].Left) || (right && pieces[x, y].Left))
                    {
                        playSplode(levelUp, x, y);
                        Destroy(pieces[x, y].gameObject);
                    }
                }
        yield return new WaitForSeconds(5.0f);
        // The grid entries are not cleared, but Unity treats objects destroyed in the first pass
        // as false here, so those pieces are skipped.
        for (int y = 0; y < 8; ++y)
            for (int x = 0; x < 8; ++x)
                if (pieces[x, y])
                    Destroy(pieces[x, y].gameObject);
        if (OnGameOver != null)
            OnGameOver();
    }

    /// <summary>
    /// Redraws the panels for the held piece and moves each piece in the grid to its tile, either
    /// at once or by sliding when animated. It also records both king squares. The held piece is
    /// not in the grid, so Update positions it instead.
    /// </summary>
    private void doLayout(bool animated = false)
    {
        if (GameSettings.Magic || battled)
        {
            playerUI[0].SetPlayer((activePiece != null && activePiece.Left) ? activePiece : null, true);
            playerUI[1].SetPlayer((activePiece != null && !activePiece.Left) ? activePiece : null, true);
        }
        for (int y = 0; y < 8; ++y)
        {
            for (int x = 0; x < 8; ++x)
            {
                if (pieces[x, y])
                {
                    // Only pieces that are off their tile are touched. Calling this again starts
                    // no new slides for pieces already in place.
                    if (pieces[x, y].transform.position != tiles.GetPosition(x, y))
                    {
                        if (animated)
                        {
                            StartCoroutine(slidePiece(pieces[x, y], tiles.GetPosition(x, y)));
                        }
                        else
                        {
                            pieces[x, y].transform.position = tiles.GetPosition(x, y);
                        }
                    }
                    if (pieces[x, y].King && pieces[x, y].Left)
                    {
                        king1Location.x = x;
                        king1Location.y = y;
                    }
                    if (pieces[x, y].King && !pieces[x, y].Left)
                    {
                        king2Location.x = x;
                        king2Location.y = y;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the piece linearly to its tile over 0.3 seconds and then snaps it there exactly, so
    /// the final frame lands on the tile even when frame time overshoots.
    /// </summary>
    IEnumerator slidePiece(ArenaPlayer piece, Vector3 position)
    {
        float slideTime         = 0.3f;
        Vector3 current         = piece.transform.position;

        for (float t = 0; t < slideTime; t += Time.deltaTime)
        {
            piece.transform.position = Vector3.Lerp(current, position, t / slideTime);
            yield return null;
        }
        piece.transform.position = position;
        yield return null;
    }

    /// <summary>
    /// Handles cursor movement over a tile. It shows only the panel for the held piece's side,
    /// previews an enemy piece under the cursor, and describes in the help text what a press on
    /// this tile would do.
    /// </summary>
    private void Tiles_onMove(int id, int x, int y)
    {
        if (OnSFX != null)
            OnSFX(AudioClipPlayer.SFX_ID.UI_Move);

        if (GameSettings.Magic || battled)
        {
            playerUI[0].gameObject.SetActive(activePiece == null ? false : activePiece.Left);
            playerUI[1].gameObject.SetActive(activePiece == null ? false : !activePiece.Left);
        }
        if (pieces[x, y])
            if (activePiece == null || pieces[x, y].Left != activePiece.Left)
                setPlayerUI(pieces[x, y]);
        // A description only appears when the tile is a legal target. The spell cases assume the
        // targeted tile holds a piece.
        if (validPlacement != null && validPlacement.Contains(new Vector2Int(x, y)))
        {
            switch (activeMagic)
            {
                case ArenaPlayer.MAGIC.Boost:
                    // Chooses "an" when the upgraded piece's name begins with a capital A, and "a"
                    // otherwise.
                    helpText.SetText("replace the " + pieces[x, y].PieceName + " with " + (pieces[x, y].UpgradePath.PieceName.StartsWith("A") ? "an " : "a ") + pieces[x, y].UpgradePath.PieceName, leftTurn);
                    return;
                case ArenaPlayer.MAGIC.Curse:
                    helpText.SetText("curse the " + pieces[x, y].PieceName + " to lose health after every turn", leftTurn);
                    return;
                case ArenaPlayer.MAGIC.Heal:
                    helpText.SetText("fully restore life of the " + pieces[x, y].PieceName, leftTurn);
                    return;
                case ArenaPlayer.MAGIC.Move:
                    helpText.SetText("move the " + activePiece.PieceName + " to this tile", leftTurn);
                    return;
                case ArenaPlayer.MAGIC.Summon:
                    helpText.SetText("place demon in this tile", leftTurn);
                    return;
                case ArenaPlayer.MAGIC.Trap:
                    helpText.SetText("Place trap in this tile", leftTurn);
                    return;
                case ArenaPlayer.MAGIC.Flip:
                    helpText.SetText("Take control of the " + pieces[x, y].PieceName, leftTurn);
                    return;
                case ArenaPlayer.MAGIC.Project:
                    helpText.SetText("do battle with the " + pieces[x, y].PieceName, leftTurn);
                    return;
                case ArenaPlayer.MAGIC.Bless:
                    helpText.SetText("Consecrate this tile against magic", leftTurn);
                    return;
                default:
                    break;
            }
        }
        // Hovering over the held piece's origin offers a cancel, matching the cancel handling in
        // Tiles_onPress.
        if (activePiece && x == pickUpX && y == pickUpY)
            helpText.SetText("cancel action", leftTurn);
        else
            helpText.SetText("", leftTurn);
    }
    /// <summary>
    /// Handles a tile press. While a spell is being aimed (activeMagic is not Move), the press
    /// either cancels, casts on a legal target, or reports why the tile was refused. Otherwise it
    /// moves the held piece, starts a battle, swaps to another friendly piece, or picks up a piece
    /// belonging to the side whose turn it is.
    /// </summary>
    private void Tiles_onPress(int id, int x, int y)
    {
        if (activeMagic != ArenaPlayer.MAGIC.Move)
        {
            // While aiming, the caster has already been put back on its origin square by
            // PlayerUI_onMagic, so cancelling only clears the selection state.
            if (x == pickUpX && y == pickUpY)
            {
                activePiece     = null;
                activeMagic     = ArenaPlayer.MAGIC.Move;
                validPlacement.Clear();
                doLayout();
                tiles.ClearHL();
                helpText.SetText("", leftTurn);

                return;
            }

            if (validPlacement.Contains(new Vector2Int(x, y)))
            {
                if (OnSFX != null) OnSFX(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                switch (activeMagic)
                {
                    case ArenaPlayer.MAGIC.Boost:
                        activePiece.useMagic(ArenaPlayer.MAGIC.Boost);
                        awardXp(activePiece, magicUsedXp);
                        // Boost works by queuing exactly MaxXp for the target. turnOver then sees
                        // Xp reach MaxXp and replaces the piece with its UpgradePath.
                        awardXp(pieces[x, y], pieces[x, y].MaxXp);
                        break;
                    case ArenaPlayer.MAGIC.Heal:
                        activePiece.useMagic(ArenaPlayer.MAGIC.Heal);
                        awardXp(activePiece, magicUsedXp);
                        // Queues the missing HP, so once turnOver adds it the piece sits at MaxHp.
                        // For example, Hp 4 of MaxHp 10 queues 6.
                        awardHp(pieces[x, y], pieces[x, y].MaxHp - pieces[x, y].Hp);
                        break;
                    case ArenaPlayer.MAGIC.Curse:
                        activePiece.useMagic(ArenaPlayer.MAGIC.Curse);
                        awardXp(activePiece, magicUsedXp);
                        pieces[x, y].Cursed = true;
                        break;
                    case ArenaPlayer.MAGIC.Trap:
                        activePiece.useMagic(ArenaPlayer.MAGIC.Trap);
                        awardXp(activePiece, magicUsedXp);
                        // The caster is back in the grid at its origin while aiming, so its side
                        // can be read there. Left casters count in index 1.
                        traps[x, y, pieces[pickUpX, pickUpY].Left ? 1 : 0]++;
                        tiles.MarkTile(x, y, Tile.Message.Trap, "X");
                        break;
                    case ArenaPlayer.MAGIC.Flip:
                        activePiece.useMagic(ArenaPlayer.MAGIC.Flip);
                        awardXp(activePiece, magicUsedXp);
                        pieces[x, y].FlipRight();
                        playSplode(levelUp, x, y);
                        break;
                    case ArenaPlayer.MAGIC.Bless:
                        activePiece.useMagic(ArenaPlayer.MAGIC.Bless);
                        awardXp(activePiece, magicUsedXp);
                        tiles.BlessTile(x, y);
                        break;
                    // The caster and the target both leave the grid and meet in battle.
                    // Arena_OnBattle puts the winner back: the caster on its origin, the target on
                    // its own square.
                    case ArenaPlayer.MAGIC.Project:
                        activePiece.useMagic(ArenaPlayer.MAGIC.Project);
                        awardXp(activePiece, magicUsedXp);
                        if (pieces[x, y].Left)
                        {
                            contestedLeft   = new Vector2Int(x, y);
                        }
                        else
                        {
                            contestedRight  = new Vector2Int(x, y);
                        }
                        setPlayerUI(pieces[x, y]);
                        StartCoroutine(StartBattle(activePiece, pieces[x, y]));
                        // Clearing the grid and returning here skips the shared turnOver below.
                        // The battle result drives the rest of the turn through Arena_OnBattle.
                        pieces[pickUpX, pickUpY]    = null;
                        activePiece                 = null;
                        pieces[x, y]                = null;
                        activeMagic                 = ArenaPlayer.MAGIC.Move;
                        validPlacement.Clear();
                        tiles.ClearHL();
                        return;
                    // A demon takes the caster's side. On an empty tile it is simply placed. On an
                    // occupied tile it fights the occupant, and if it wins it is dispelled in
                    // turnOver.
                    case ArenaPlayer.MAGIC.Summon:
                        activePiece.useMagic(ArenaPlayer.MAGIC.Summon);
                        awardXp(activePiece, magicUsedXp);
                        ArenaPlayer newDemon    = Instantiate(pf_Demon, transform);

                        if (!pieces[pickUpX, pickUpY].Left)
                            newDemon.FlipRight();

                        if (!pieces[x, y])
                        {
                            pieces[x, y]        = newDemon;
                            doLayout();
                        }
                        else
                        {
                            contestedRight = contestedLeft = new Vector2Int(x, y);
                            newDemon.transform.position = tiles.GetPosition(x, y);
                            setPlayerUI(newDemon);
                            setPlayerUI(pieces[x, y]);
                            StartCoroutine(StartBattle(newDemon, pieces[x, y]));
                            activePiece         = null;
                            pieces[x, y]        = null;
                            activeMagic         = ArenaPlayer.MAGIC.Move;
                            validPlacement.Clear();
                            return;
                        }
                        break;
                    default:
                        break;
                }
                // Shared ending for every spell except Project and a contested Summon: clear the
                // selection and resolve the turn.
                activePiece     = null;
                activeMagic     = ArenaPlayer.MAGIC.Move;
                validPlacement.Clear();
                doLayout();
                tiles.ClearHL();
                StartCoroutine(turnOver(0.5f, false, false));
                return;
            }
            // Blessed tiles are excluded from every target list, so a refused press on one gets
            // its own explanation.
            if (tiles.Immune(x, y))
            {
                helpText.SetText("blessed tiles are immune to magic", leftTurn);
            }
            else
            {
                helpText.SetText("invalid location", leftTurn);
            }
        }
        else
        {
            if (activePiece) // If we have an active piece...
            {
                if (!pieces[x, y]) // ... and the tile is NOT occupied ...
                {
                    if (validPlacement.Contains(new Vector2Int(x, y)) || (x == pickUpX && y == pickUpY)) // ... and we selected a highlighted tile (or the original tile of the piece)...
                    {
                        pieces[x, y] = activePiece;
                        doLayout(true);
                        if (x != pickUpX || y != pickUpY) // ... and we placed the piece on a new tile ...
                        {
                            timer = maxTimer; // ... then reset the timer ...
                            awardXp(activePiece, movedXp);
                            // Castling moves the king two files. The rook on the end it moved
                            // toward then jumps to the square the king passed over.
                            if (activePiece.King && activePiece.castle) // ... and it's a castle move ...
                            {
                                // King moved toward higher files. For example, a king going from
                                // file 3 to file 5 brings the rook from file 7 to file 4.
                                if (pickUpY - y == -2) // ... move the rook too ...
                                {
                                    pieces[x, 7].Moved();
                                    pieces[x, y - 1] = pieces[x, 7];
                                    pieces[x, 7] = null;
                                    doLayout(true);
                                }
                                else if (pickUpY - y == 2) // ... move the rook too ...
                                {
                                    // King moved toward lower files. For example, a king going
                                    // from file 3 to file 1 brings the rook from file 0 to file 2.
                                    pieces[x, 0].Moved();
                                    pieces[x, y + 1] = pieces[x, 0];
                                    pieces[x, 0] = null;
                                    doLayout(true);
                                }
                            }
                            activePiece.Moved(); // ... mark that first move has been used ...
                            if (OnSFX != null)
                                OnSFX(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                            StartCoroutine(turnOver(0.5f, false, false));
                        }
                        helpText.SetText("", leftTurn);
                        activePiece = null;
                        validPlacement.Clear(); // ... and clear highlights
                        tiles.ClearHL();
                        return;
                    }
                }

                // A capture only happens when the enemy square is in the legal list. Pressing an
                // enemy outside the list or an empty illegal tile leaves the piece held.
                if (pieces[x, y] && activePiece.Left != pieces[x, y].Left) // ... is the tile occupied by an enemy? Is it a valid move? ...
                {
                    if (OnBattle != null && validPlacement.Contains(new Vector2Int(x, y)))
                    {
                        // Both contested squares are set to the target, so whichever piece wins
                        // the battle is placed there.
                        battled                     = true;
                        contestedRight = contestedLeft = new Vector2Int(x, y);
                        StartCoroutine(slidePiece(activePiece, tiles.GetPosition(x, y)));
                        setPlayerUI(activePiece);
                        setPlayerUI(pieces[x, y]);
                        StartCoroutine(StartBattle(activePiece, pieces[x, y]));
                        activePiece.Moved();
                        activePiece = null;
                        validPlacement.Clear();
                        tiles.ClearHL();
                        pieces[x, y]                = null; // ... and clear the tile ...
                        if (OnSFX != null)
                            OnSFX(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    }
                }else if (pieces[x, y] && activePiece.Left == pieces[x, y].Left) // ... is it an allied piece?...
                {
                    // The held piece goes back to its origin before the friendly piece is picked
                    // up, so the grid never loses a piece during the swap.
                    pieces[pickUpX, pickUpY] = activePiece; // ... put the old piece back ...
                    doLayout();
                    validPlacement.Clear();
                    tiles.ClearHL();
                    if (OnSFX != null)
                        OnSFX(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    pickUpPiece(x, y); // ... and pick up the friendly piece instead ...
                    return;
                }
            }
            else
            {
                if(pieces[x, y]) // if the tile is occupied ...
                {
                    // Only pieces of the side to move can be picked up. Presses on enemy pieces or
                    // empty tiles are ignored when nothing is held.
                    if((leftTurn && pieces[x, y].Left) || (!leftTurn && !pieces[x, y].Left))
                    {
                        if (OnSFX != null)
                            OnSFX(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                        pickUpPiece(x, y);
                    }
                }
            }
        }
    }

    /// <summary>
    /// End-of-turn resolution. It runs its passes over the whole grid in a fixed order, pausing on
    /// each affected piece so the change can be seen. The order is: queued HP, queued XP and
    /// upgrades, pawn promotion, traps, curses, then deaths and blessed-tile healing. After that it
    /// passes the turn or starts cleanUp.
    /// </summary>
    IEnumerator turnOver(float t = 0.5f, bool leftWin = false, bool rightWin = false)
    {
        // Stops the turn timer and hides the cursor for the whole resolution. Both are restored
        // only when the turn passes normally.
        turnResolving = true;
        helpText.SetText("", leftTurn);
        tiles.ClearHL();
        tileSelection.SetCursorActive(false);
        validPlacement.Clear();
        setPlayerUI(null);

        // The delay lets a piece that is sliding or landing finish before any stats change.
        if (t > 0.0f)
            yield return new WaitForSeconds(t);
        else
            yield return null;
        // resolve stat upgrades
        for (int y = 0; y < 8; ++y)
        {
            // HP is applied before the death pass, so a heal or revive queued this turn can keep a
            // piece alive.
            for (int x = 0; x < 8; ++x)
            {
                if (pieces[x, y])
                {
                    if (hpBonus.ContainsKey(pieces[x, y]))
                    {
                        setPlayerUI(pieces[x, y]);
                        pieces[x, y].SetHp(pieces[x, y].Hp + hpBonus[pieces[x, y]], true);
                        helpText.SetText("The " + pieces[x, y].PieceName + " has been healed", pieces[x, y].Left);
                        if (OnSFX != null)
                            OnSFX.Invoke(AudioClipPlayer.SFX_ID.Bonus_HP);

                        yield return new WaitForSeconds(0.75f);
                        setPlayerUI(null);
                    }
                }
            }
        }
        yield return null;
        for (int y = 0; y < 8; ++y)
        {
            for (int x = 0; x < 8; ++x)
            {
                if (pieces[x, y])
                {
                    // A piece with MaxXp of 0 or less never receives XP, but it can still be
                    // upgraded by the check below if it has an UpgradePath.
                    if (xpBonus.ContainsKey(pieces[x, y]) && pieces[x, y].MaxXp > 0)
                    {
                        helpText.SetText("The " + pieces[x, y].PieceName + " has gained experience", pieces[x, y].Left);
                        setPlayerUI(pieces[x, y]);
                        pieces[x, y].SetXp(pieces[x, y].Xp + xpBonus[pieces[x, y]]);
                        if (OnSFX != null)
                            OnSFX(AudioClipPlayer.SFX_ID.Bonus_XP);

                        yield return new WaitForSeconds(0.75f);
                        setPlayerUI(null);
                    }
                    // This check runs whether or not XP was added this turn, so any piece that
                    // already meets its threshold is replaced by upgradePlayer here.
                    if (pieces[x, y].UpgradePath != null && pieces[x, y].Xp >= pieces[x, y].MaxXp)
                    {
                        helpText.SetText("The " + pieces[x, y].PieceName + " has been promoted", pieces[x, y].Left);
                        upgradePlayer(x, y);
                        cameraShader.BoostIntensity(1.5f, 0.2f);
                        setPlayerUI(pieces[x, y]);

                        yield return new WaitForSeconds(1.0f);
                        setPlayerUI(null);
                    }
                }
            }
        }
        yield return null;
        for (int y = 0; y < 8; ++y)
        {
            for (int x = 0; x < 8; ++x)
            {
                if (pieces[x, y])
                {
                    if (pieces[x, y].Pawn)
                    {
                        // Left pawns promote on reaching x 7 and right pawns on reaching x 0. The
                        // replacement is always a queen, and it is flipped when it belongs to the
                        // right side.
                        if ((x == 0 && !pieces[x, y].Left) || (x == 7 && pieces[x, y].Left))
                        {
                            helpText.SetText("The " + pieces[x, y].PieceName + " has been promoted", pieces[x, y].Left);
                            playSplode(levelUp, x, y);
                            ArenaPlayer newQueen    = Instantiate(pf_Queen, transform);
                            if (x == 0)
                                newQueen.FlipRight();
                            Destroy(pieces[x, y].gameObject);
                            pieces[x, y]            = newQueen;
                            doLayout();

                            yield return new WaitForSeconds(1.0f);
                        }
                    }
                }
            }
        }
        yield return null;
        // resolve traps
        for (int y = 0; y < 8; ++y)
        {
            for (int x = 0; x < 8; ++x)
            {
                if (pieces[x, y])
                {
                    // A piece checks only the trap count laid by the other side. A left piece
                    // reads index 0, which holds the right side's traps.
                    if (traps[x, y, pieces[x, y].Left ? 0 : 1] > 0)
                    {
                        tiles.MarkTile(x, y, Tile.Message.Trap, "X");
                        yield return new WaitForSeconds(0.5f);
                        setPlayerUI(pieces[x, y]);
                        // A trap leaves five percent of current HP, rounded down. For example, Hp
                        // 40 becomes 2, and any Hp below 20 becomes 0, so the piece dies in the
                        // death pass.
                        pieces[x, y].SetHp(Mathf.FloorToInt(pieces[x, y].Hp * 0.05f), true);
                        // Every trap on the tile laid by that side is used up at once, however
                        // many were stacked.
                        traps[x, y, pieces[x, y].Left ? 0 : 1]  = 0;
                        helpText.SetText("The " + pieces[x, y].PieceName + " has been hurt by a trap", pieces[x, y].Left);

                        yield return new WaitForSeconds(1.0f);
                        setPlayerUI(null);
                    }
                }
            }
        }
        yield return null;
        for (int y = 0; y < 8; ++y)
        {
            for (int x = 0; x < 8; ++x)
            {
                if (pieces[x, y])
                {
                    if (pieces[x, y].Cursed)
                    {
                        yield return new WaitForSeconds(0.5f);
                        setPlayerUI(pieces[x, y]);
                        // A curse costs 3 HP each turn, never going below zero. It persists until
                        // the piece dies or is revived.
                        pieces[x, y].SetHp(Mathf.Max(pieces[x, y].Hp - 3, 0), true);
                        helpText.SetText("The " + pieces[x, y].PieceName + " is cursed", pieces[x, y].Left);

                        yield return new WaitForSeconds(1.0f);
                        setPlayerUI(null);
                    }
                }
            }
        }
        yield return null;
        for (int y = 0; y < 8; ++y)
        {
            for (int x = 0; x < 8; ++x)
            {
                if (pieces[x, y])
                {
                    // resolve deaths
                    if (pieces[x, y].Hp < 1)
                    {
                        // A piece at zero HP is removed here. The effect is played before its grid
                        // entry is cleared, because playSplode reads the position from the grid.
                        yield return new WaitForSeconds(0.5f);
                        if (pieces[x, y].Summon)
                            playSplode(levelUp, x, y);
                        else
                            playSplode(splodeBig, x, y);
                        helpText.SetText("The " + pieces[x, y].PieceName + " has been " + (pieces[x, y].Summon ? "dispelled" : "destroyed"), pieces[x, y].Left);

                        if (OnDead != null)
                            OnDead(pieces[x, y]);
                        // Pieces killed outside battle, such as by traps, curses or archers,
                        // become revive candidates in the same way as battle losers.
                        if (pieces[x, y].Left)
                        {
                            if (!leftDead || leftDead.ReviveValue < pieces[x, y].ReviveValue)
                                leftDead        = pieces[x, y];
                        }
                        else
                        {
                            if (!rightDead || rightDead.ReviveValue < pieces[x, y].ReviveValue)
                                rightDead = pieces[x, y];
                        }
                        // A king dying here overrides the win flags passed in from Arena_OnBattle.
                        if (pieces[x, y].King)
                        {
                            leftWin         = pieces[x, y].Left == false;
                            rightWin        = pieces[x, y].Left;
                        }
                        pieces[x, y]        = null;
                        yield return new WaitForSeconds(1.0f);
                    }else if (pieces[x, y] != null && tiles.Immune(x, y))
                    {
                        // A surviving piece on a blessed tile regains 1 HP per turn, up to MaxHp.
                        if(pieces[x, y].Hp < pieces[x, y].MaxHp)
                        {
                            setPlayerUI(pieces[x, y]);
                            pieces[x, y].SetHp(pieces[x, y].Hp + 1, true);
                            if (OnSFX != null)
                                OnSFX.Invoke(AudioClipPlayer.SFX_ID.Bonus_HP);
                            helpText.SetText("The " + pieces[x, y].PieceName + " has been healed by the blessed tile", pieces[x, y].Left);
                            yield return new WaitForSeconds(0.75f);

                            setPlayerUI(null);
                        }
                    }
                }
            }
        }
        yield return new WaitForSeconds(1.0f);

        // Bonuses last for a single turn, so both dictionaries are emptied before the next turn
        // can award more.
        hpBonus.Clear();
        xpBonus.Clear();
        helpText.SetText("", leftTurn);
        // After a win, turnResolving stays true and the cursor stays hidden, so play does not
        // resume.
        if (leftWin || rightWin)
        {
            StartCoroutine(cleanUp(leftWin, rightWin));
            yield break;
        }
        else
        {
            leftTurn = !leftTurn;
            turnResolving = false;
            timer = maxTimer;
            tileSelection.SetCursorActive(true);
            // turns advances only when play comes back to the left side, so it counts full rounds.
            if (leftTurn)
                turns++;
            if (OnTurn != null)
            {
                OnTurn(leftTurn, leftTurn ? king1Location : king2Location);
            }
        }
    }

    /// <summary>
    /// Starts a battle between two pieces that the caller has already taken out of the grid. It
    /// freezes the timer, hides the cursor, plays the defender's hit reaction, and then raises
    /// OnBattle.
    /// </summary>
    private IEnumerator StartBattle(ArenaPlayer attacker, ArenaPlayer defender)
    {
        turnResolving = true;
        // For AI-driven battles, both sides are forced to AI control until Arena_OnBattle restores
        // the saved flags.
        if(GameSettings.AIBattles)
        {
            leftAI              = ChessInput.LeftAI;
            rightAI             = ChessInput.RightAI;
            ChessInput.LeftAI   = true;
            ChessInput.RightAI  = true;
        }
        helpText.SetText("prepare for battle", leftTurn);
        tileSelection.SetCursorActive(false);
        yield return new WaitForSeconds(0.5f);
        defender.Attacked();
        yield return new WaitForSeconds(0.5f);
        helpText.SetText("", leftTurn);
        if (OnBattle != null)
        {
            OnBattle(attacker, defender);
        }
    }

    /// <summary>
    /// Lifts a piece out of the grid so it can hover in Update and so its origin reads as empty.
    /// The origin is recorded for cancelling and for returning after a battle.
    /// </summary>
    private void pickUpPiece(int x, int y)
    {
        activePiece             = pieces[x, y];
        // The held piece's contested square defaults to its origin. That is where it returns after
        // winning a Project battle.
        if (activePiece.Left)
            contestedLeft       = new Vector2Int(x, y);
        else
            contestedRight      = new Vector2Int(x, y);


        setPlayerUI(activePiece);
        pieces[x, y]            = null;
        pickUpX                 = x;
        pickUpY                 = y;

        // A piece with spells hides the cursor and detaches tile input while the magic menu is
        // open. reactivateTiles must later re-attach the handlers exactly once.
        if(activePiece.Magic.Length > 0)
        {
            tileSelection.onPress      -= Tiles_onPress;
            tileSelection.onMove       -= Tiles_onMove;
            tileSelection.SetCursorActive(false);
            playerUI[activePiece.Left ? 0 : 1].ShowMagicMenu();
        }
        else
        {
            // get valid placement moves (highlight)
            validPlacement          = getValidPlacement(activePiece, x, y);
            // An empty list still leaves the piece held, and the player can press the origin to
            // put it back.
            if (validPlacement.Count > 0)
                helpText.SetText("select a tile to move the " + activePiece.PieceName, leftTurn);
            else
                helpText.SetText("the " + activePiece.PieceName + " has no legal moves available right now", leftTurn);
        }
    }

    /// <summary>
    /// Applies the choice from the magic menu. Move behaves like an ordinary pick-up. Every other
    /// choice puts the caster back on its origin, gives control to the caster's side, and builds
    /// the list of legal targets. Most choices end by restoring tile input with the cursor shown.
    /// </summary>
    private void PlayerUI_onMagic(ArenaPlayer.MAGIC magic)
    {
        if(magic == ArenaPlayer.MAGIC.Move)
        {
            activeMagic             = ArenaPlayer.MAGIC.Move;
            // The caster is taken out of the grid again so its origin reads as empty for the move
            // list and for dropping it back.
            pieces[pickUpX, pickUpY] = null;
            if (OnSFX != null)
                OnSFX.Invoke(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
            setPlayerUI(activePiece);
            validPlacement          = getValidPlacement(activePiece, pickUpX, pickUpY);

            if(validPlacement.Count > 0)
                helpText.SetText("select a tile to move the " + activePiece.PieceName, leftTurn);
            else
                helpText.SetText("the " + activePiece.PieceName + " has no legal moves available right now", leftTurn);
            StartCoroutine(reactivateTiles(true));
            return;
        }
        else
        {
            activeMagic             = magic;
            setPlayerUI(activePiece);
            // Controller 1 for the left side and 2 for the right side.
            tileSelection.ActiveController  = activePiece.Left ? 1 : 2;
            // While aiming, the caster stays in the grid at its origin, so target lists and trap
            // ownership can read it there.
            pieces[pickUpX, pickUpY] = activePiece;

            bool isLeft             = activePiece.Left;
            doLayout();
            switch (magic)
            {
                case ArenaPlayer.MAGIC.Cancel:
                    activePiece         = null;
                    activeMagic         = ArenaPlayer.MAGIC.Move;
                    validPlacement.Clear();
                    doLayout();
                    break;
                case ArenaPlayer.MAGIC.Heal:
                    if (OnSFX != null)
                        OnSFX.Invoke(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    validPlacement      = getValidTeamPieces(pieces[pickUpX, pickUpY], false, false);
                    helpText.SetText("select a one of your warriors to fully heal", leftTurn);
                    break;
                case ArenaPlayer.MAGIC.Curse:
                    if (OnSFX != null)
                        OnSFX.Invoke(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    validPlacement      = getValidTeamPieces(pieces[pickUpX, pickUpY], true, false);
                    helpText.SetText("select an enemy warrior to curse", leftTurn);
                    break;
                case ArenaPlayer.MAGIC.Boost:
                    if (OnSFX != null)
                        OnSFX.Invoke(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    // Boost targets the caster's own pieces that have an UpgradePath and stand on
                    // tiles that are not blessed. The caster itself can qualify.
                    validPlacement      = getValidUpgrade(isLeft, false);
                    helpText.SetText("select a one of your warriors to replace with a more powerful warrior", leftTurn);
                    break;
                case ArenaPlayer.MAGIC.Trap:
                    if (OnSFX != null)
                        OnSFX.Invoke(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    // Traps go on any empty tile that is not blessed, other than the caster's
                    // origin.
                    validPlacement      = getValidTrapLocation(false, false, false);
                    helpText.SetText("Select a tile to place the trap", leftTurn);
                    break;
                case ArenaPlayer.MAGIC.Flip:
                    if (OnSFX != null)
                        OnSFX.Invoke(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    // Flip targets enemy pieces other than kings.
                    validPlacement      = getValidTeamPieces(pieces[pickUpX, pickUpY], true, false, true);
                    helpText.SetText("Select an enemy warrior to control", leftTurn);
                    break;
                case ArenaPlayer.MAGIC.Project:
                    if (OnSFX != null)
                        OnSFX.Invoke(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    validPlacement      = getValidTeamPieces(pieces[pickUpX, pickUpY], true, false);
                    helpText.SetText("Select an enemy warrior to battle", leftTurn);
                    break;
                case ArenaPlayer.MAGIC.Bless:
                    if (OnSFX != null)
                        OnSFX.Invoke(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    // Bless targets tiles that are empty or hold the caster's own pieces,
                    // excluding blessed tiles and the origin.
                    validPlacement      = getValidTrapLocation(pieces[pickUpX, pickUpY].Left, !pieces[pickUpX, pickUpY].Left, false);
                    helpText.SetText("Select a tile to consecrate", leftTurn);
                    break;
                case ArenaPlayer.MAGIC.Summon:
                    if (OnSFX != null)
                        OnSFX.Invoke(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    validPlacement      = getValidTeamPieces(pieces[pickUpX, pickUpY], true, false);
                    helpText.SetText("Select a tile to summon a demon warrior to do battle", leftTurn);
                    break;
                // Revive returns without restoring tile input. The choice arrives through
                // KillCounter_onRevive, which restores the input itself.
                case ArenaPlayer.MAGIC.Revive:
                    if (OnSFX != null)
                        OnSFX.Invoke(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    helpText.SetText("select a fallen warrior to place back on the board", leftTurn);
                    return;
                // Archers needs no target. It fires at once, and the archers coroutine restores
                // input and resolves the turn.
                case ArenaPlayer.MAGIC.Archers:
                    if (OnSFX != null)
                        OnSFX.Invoke(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    activePiece.useMagic(ArenaPlayer.MAGIC.Archers);
                    StartCoroutine(archers(pickUpX, pickUpY));
                    tiles.ClearHL();
                    return;
                default:
                    if (OnSFX != null)
                        OnSFX.Invoke(leftTurn ? AudioClipPlayer.SFX_ID.Left_Move : AudioClipPlayer.SFX_ID.Right_Move);
                    activeMagic         = ArenaPlayer.MAGIC.Move;
                    activePiece         = pieces[pickUpX, pickUpY];
                    validPlacement      = getValidPlacement(activePiece, pickUpX, pickUpY);
                    helpText.SetText("select a tile to move the " + activePiece.PieceName, leftTurn);
                    break;
            }
            // Restores tile input with the cursor shown, so the player can now press a target or
            // the origin to cancel.
            StartCoroutine(reactivateTiles(true));
        }
    }
    /// <summary>
    /// As the menu selection changes, previews the tiles each spell could affect by highlighting
    /// them. Revive and Null highlight nothing. The chosen spell later rebuilds the list in
    /// PlayerUI_onMagic.
    /// </summary>
    private void PlayerUI_onMagicSelect(ArenaPlayer.MAGIC magic, int index)
    {
        tiles.ClearHL();
        if (activePiece)
        {
            bool left                   = activePiece.Left;
            switch (magic)
            {
                case ArenaPlayer.MAGIC.Move:
                    validPlacement      = getValidPlacement(activePiece, pickUpX, pickUpY);
                    break;
                case ArenaPlayer.MAGIC.Archers:
                    validPlacement      = getArcherLocations(pickUpX, pickUpY);
                    break;
                case ArenaPlayer.MAGIC.Heal:
                    validPlacement      = getValidTeamPieces(activePiece, false, true);
                    break;
                case ArenaPlayer.MAGIC.Boost:
                    validPlacement      = getValidUpgrade(left, true);
                    break;
                case ArenaPlayer.MAGIC.Curse:
                    validPlacement      = getValidTeamPieces(activePiece, true, true);
                    break;
                case ArenaPlayer.MAGIC.Trap:
                    validPlacement      = getValidTrapLocation(false, false, true);
                    break;
                case ArenaPlayer.MAGIC.Flip:
                    validPlacement      = getValidTeamPieces(activePiece, true, true, true);
                    break;
                case ArenaPlayer.MAGIC.Bless:
                    validPlacement      = getValidTrapLocation(left, !left, true);
                    break;
                case ArenaPlayer.MAGIC.Project:
                    validPlacement      = getValidTeamPieces(activePiece, true, true);
                    break;
                case ArenaPlayer.MAGIC.Summon:
                    validPlacement      = getValidTeamPieces(activePiece, true, true);
                    break;
                case ArenaPlayer.MAGIC.Revive:
                    break;
                case ArenaPlayer.MAGIC.Null:
                    break;
                default:

                    break;
            }
        }
    }

    /// <summary>
    /// Fires at every tile within three steps, counting rows plus files, of the caster, in random
    /// order. Each enemy hit loses 7 HP, never going below zero, and friendly pieces are unharmed.
    /// The turn then resolves as usual.
    /// </summary>
    public IEnumerator archers(int fromX, int fromY)
    {
        turnResolving = true;
        awardXp(activePiece, magicUsedXp);
        bool left = activePiece.Left;
        activeMagic                 = ArenaPlayer.MAGIC.Move;
        // The caster was still held from pickUpPiece, so it goes back to its origin before the
        // volley.
        pieces[pickUpX, pickUpY]    = activePiece;
        activePiece                 = null;
        List<Vector2Int> targets    = new List<Vector2Int>();
        for(int x = Mathf.Max(0, fromX - 3); x < Mathf.Min(8, fromX + 4); ++x)
        {
            // The file range narrows by one for each row away from the caster, forming a diamond
            // clipped to the board. For example, from (0, 0) it covers 4 + 3 + 2 + 1 = 10 tiles,
            // and away from the edges it covers 25.
            for (int y = Mathf.Max(0, fromY - (3 - Mathf.Abs(x - fromX))); y < Mathf.Min(8, fromY + (4 - Mathf.Abs(x - fromX))); ++y )
            {
                targets.Add(new Vector2Int(x, y));
            }
        }
        int count = targets.Count;
        while(count > 0)
        {
            // Picks a random tile among those not yet hit and then shrinks the pool, so each tile
            // is hit exactly once.
            int index           = Random.Range(0, count--);
            int tx              = targets[index].x;
            int ty              = targets[index].y;
            
            targets.RemoveAt(index);

            tiles.MarkTile(tx, ty, Tile.Message.Arrow, "Arrow Hit");

            if(OnSFX != null)
                OnSFX.Invoke(AudioClipPlayer.SFX_ID.Archer_Shot);
            if (pieces[tx, ty] && pieces[tx, ty].Left != left)
            {
                setPlayerUI(pieces[tx, ty]);
                pieces[tx, ty].SetHp(Mathf.Max(0, pieces[tx, ty].Hp - 7), true);
            }

            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.4f);
        StartCoroutine(reactivateTiles(false));
        StartCoroutine(turnOver(0.5f, false, false));

        yield break;
    }

    /// <summary>
    /// Re-attaches the tile handlers after 0.2 seconds and sets the cursor's visibility. Each call
    /// adds one more subscription, so it must follow a removal such as the one in pickUpPiece,
    /// otherwise presses would be handled twice.
    /// </summary>
    public IEnumerator reactivateTiles(bool activateCursor)
    {
        yield return new WaitForSeconds(0.2f);
        tileSelection.onPress += Tiles_onPress;
        tileSelection.onMove += Tiles_onMove;
        tileSelection.SetCursorActive(activateCursor);
    }

    /// <summary>
    /// Returns the same diamond of tiles that archers fires at and can highlight it. The diamond
    /// includes the caster's own tile.
    /// </summary>
    private List<Vector2Int> getArcherLocations(int fromX, int fromY, bool doHilight = true)
    {
        List<Vector2Int> valid      = new List<Vector2Int>();
        for (int x = Mathf.Max(0, fromX - 3); x < Mathf.Min(8, fromX + 4); ++x)
        {
            for (int y = Mathf.Max(0, fromY - (3 - Mathf.Abs(x - fromX))); y < Mathf.Min(8, fromY + (4 - Mathf.Abs(x - fromX))); ++y )
            {
                valid.Add(new Vector2Int(x, y));
            }
        }
        if (doHilight)
            tiles.HilightTiles(valid);

        return valid;
    }

    /// <summary>
    /// Returns the squares of the given side's pieces that have an UpgradePath and are not on
    /// blessed tiles.
    /// </summary>
    private List<Vector2Int> getValidUpgrade(bool left, bool doHilight = true)
    {
        List<Vector2Int> valid      = new List<Vector2Int>();

        for (int x = 0; x < 8; ++x)
        {
            for (int y = 0; y < 8; ++y)
            {
                if (pieces[x,y] && pieces[x, y].Left == left)
                {
                    if (pieces[x, y].UpgradePath && !tiles.Immune(x, y))
                        valid.Add(new Vector2Int(x, y));
                }
            }
        }
        if (doHilight)
            tiles.HilightTiles(valid);

        return valid;
    }

    /// <summary>
    /// Returns tiles that are empty or, when left or right is set, hold pieces of that side.
    /// Blessed tiles and the held piece's origin are excluded. With both flags false, only empty
    /// tiles qualify.
    /// </summary>
    private List<Vector2Int> getValidTrapLocation(bool left, bool right, bool doHilight = true)
    {
        List<Vector2Int> valid      = new List<Vector2Int>();

        for (int x = 0; x < 8; ++x)
        {
            for (int y = 0; y < 8; ++y)
            {
                if (x != pickUpX || y != pickUpY)
                {
                    if (!pieces[x, y] || (left && pieces[x, y].Left) || (right && !pieces[x, y].Left))
                    {
                        if (!tiles.Immune(x, y))
                            valid.Add(new Vector2Int(x, y));
                    }
                }
            }
        }
        
        if (doHilight)
            tiles.HilightTiles(valid);

        return valid;
    }

    /// <summary>
    /// Returns the squares of pieces on pl's side, or of its enemies when getEnemy is true. pl
    /// itself, blessed tiles and, when blockKings is set, kings are excluded.
    /// </summary>
    private List<Vector2Int> getValidTeamPieces(ArenaPlayer pl, bool getEnemy, bool doHilight = true, bool blockKings = false)
    {
        List<Vector2Int> valid      = new List<Vector2Int>();

        for (int x = 0; x < 8; ++x)
        {
            for (int y = 0; y < 8; ++y)
            {
                if (pieces[x, y] && pieces[x, y] != pl)
                {
                    if (!tiles.Immune(x, y))
                    {
                        if (!blockKings || !pieces[x, y].King)
                        {
                            if ((pieces[x, y].Left == pl.Left && !getEnemy) || (!(pieces[x, y].Left == pl.Left) && getEnemy))
                                valid.Add(new Vector2Int(x, y));
                        }
                    }
                }
            }
        }
        if (doHilight)
            tiles.HilightTiles(valid);

        return valid;
    }

    /// <summary>
    /// Returns tiles that are empty or hold pieces of the given side, excluding blessed tiles and
    /// the held piece's origin.
    /// </summary>
    private List<Vector2Int> getValidSummonLocation(bool left, bool doHilight = true)
    {
        List<Vector2Int> valid      = new List<Vector2Int>();

        for (int x = 0; x < 8; ++x)
        {
            for (int y = 0; y < 8; ++y)
            {
                if (x != pickUpX || y != pickUpY)
                {
                    if (!pieces[x, y] || (pieces[x, y] && pieces[x, y].Left == left))
                    {
                        if (!tiles.Immune(x, y))
                            valid.Add(new Vector2Int(x, y));
                    }
                }
            }
        }
        if (doHilight)
            tiles.HilightTiles(valid);

        return valid;
    }

    /// <summary>
    /// Builds the legal destinations for pl standing at (x, y) from its PathNodes. Each node gives
    /// a step (x, y) and a range z. The x step is negated for right-side pieces so that forward
    /// always points at the enemy.
    /// </summary>
    private List<Vector2Int> getValidPlacement(ArenaPlayer pl, int x, int y, bool doHilight = true)
    {
        int tmpX     = x;
        int tmpY     = y;
        
        List<Vector2Int> valid      = new List<Vector2Int>();

        if(pl.King && pl.castle) // special castle movement
        {
            // Castling requires a rook that can still castle three files down or four files up,
            // with every square between it and the king empty. For example, a king at file 3 with
            // the rook at file 0 and files 1 and 2 empty gains file 1.
            if(pieces[x, y - 3] && pieces[x, y - 3].castle && pieces[x, y - 1] == null && pieces[x, y - 2] == null)
            {
                valid.Add(new Vector2Int(x, y - 2));

            }
            if(pieces[x, y + 4] && pieces[x, y + 4].castle && !pieces[x, y + 1] && !pieces[x, y + 2] && !pieces[x, y + 3])
            {
                valid.Add(new Vector2Int(x, y + 2));
            }
        }
        for(int n = 0; n < pl.PathNodes.Length; ++n)
        {
            tmpX             = x + (int)pl.PathNodes[n].x * (pl.Left ? 1 : -1);
            tmpY             = y + (int)pl.PathNodes[n].y;

            // A node with range 0 is a one-step capture. It is legal only when an enemy occupies
            // the square.
            if ((int)pl.PathNodes[n].z == 0) // special attack move
            {
                if(tmpX >= 0 && tmpY >= 0 && tmpX < pieces.GetLength(0) && tmpY < pieces.GetLength(1))
                {
                    if (pieces[tmpX, tmpY] && pl.Left != pieces[tmpX, tmpY].Left)
                    {
                        valid.Add(new Vector2Int(tmpX, tmpY));
                    }
                }

                continue;
            }

            // Walks up to z steps along the node's direction and stops at the first occupied
            // square. For example, a node (1, 0, 2) on a right-side piece at (6, 3) yields (5, 3)
            // and then (4, 3).
            for (int r = 1; r <= pl.PathNodes[n].z; ++r)
            {
                tmpX = x + (int)pl.PathNodes[n].x * r * (pl.Left ? 1 : -1);
                tmpY = y + (int)pl.PathNodes[n].y * r;
                if(tmpX >= 0 && tmpY >= 0 && tmpX < pieces.GetLength(0) && tmpY < pieces.GetLength(1))
                {
                    if(pieces[tmpX, tmpY])
                    {
                        // The blocking square counts only when it holds an enemy and the mover is
                        // not a pawn, so pawns cannot capture along their movement rays.
                        if (!pl.Pawn && pl.Left != pieces[tmpX, tmpY].Left)
                        {
                            valid.Add(new Vector2Int(tmpX, tmpY));
                        }
                        break;
                    }
                    valid.Add(new Vector2Int(tmpX, tmpY));
                }
            }
        }
        if(doHilight)
            tiles.HilightTiles(valid);

        return valid;
    }

    /// <summary>
    /// Collects every candidate move for one side, yielding once per square so the search is spread
    /// over 64 frames. It then picks one of the best. If no candidate exists, the callback is never
    /// invoked.
    /// </summary>
    public IEnumerator GetAIMove(bool left, System.Action<Vector2Int, Vector2Int, ArenaPlayer.MAGIC, ArenaPlayer> callback)
    {
        List<AIMove> moves   = new List<AIMove>();
        
        ArenaPlayer pl;

        for(int x = 0; x < 8; ++x)
        {
            for(int y = 0; y < 8; ++y)
            {
                pl          = pieces[x, y];
                if (pl && pl.Left == left)
                {
                    moves.AddRange(getAIMoveMagic(pl, x, y));
                }
                yield return null;
            }
        }
        // Sorts best first, using AIMove.CompareTo.
        moves.Sort();
        if (moves.Count == 0)
            yield break;
        // Picks at random among the top Max(10 − turns, 2) candidates, wrapping with modulo when
        // fewer exist. For example, at turns 0 it picks from the top 10; from turns 8 on, from the
        // top 2; and with 3 moves, index 7 maps to 7 % 3 = 1.
        AIMove m        = moves[Random.Range(0, Mathf.Max(10 - turns, 2)) % moves.Count];
        print(m);
        callback(m.move, m.from, m.magic, m.reviveTarget);

        yield break;
    }

    /// <summary>
    /// Scores all moves and spells for one piece. Plain moves score how much closer they bring the
    /// piece to the enemy king, plus the AttackValue of any piece they capture. Each spell uses the
    /// matching value of its target piece.
    /// </summary>
    private List<AIMove> getAIMoveMagic(ArenaPlayer pl, int x, int y)
    {
        List<AIMove> moves      = new List<AIMove>();
        int score               = 0;
        List<Vector2Int> valid  = getValidPlacement(pl, x, y, false);
        for(int v = 0; v < valid.Count; ++v)
        {
            Vector2Int target       = pl.Left ? king2Location : king1Location;
            if (pl.Pawn)
            {
                // Pawns aim at the rank just beyond the enemy back rank, in their current file,
                // rather than at the king.
                target              = pl.Left ? new Vector2Int(8, y) : new Vector2Int(0, y);
            }
            // Three points per unit of straight-line distance gained. For example, a left knight
            // going from (0, 1) to (2, 2) with the enemy king at (7, 3) closes from about 7.28 to
            // 5.10, and 3 × 2.18 rounds to 7.
            score                   = Mathf.RoundToInt(3.0f * (Vector2Int.Distance(target, new Vector2Int(x, y)) - Vector2Int.Distance(target, valid[v])));

            ArenaPlayer targetPiece = pieces[valid[v].x, valid[v].y];
            if(targetPiece)
                score               += targetPiece.AttackValue;
            // Integer division halves a king's score, rounding toward zero, which makes the AI
            // less eager to move its king.
            if (pl.King)
                score /= 2;
            moves.Add(new AIMove(pl, valid[v], new Vector2Int(x, y), pl.Magic.Length > 0 ? ArenaPlayer.MAGIC.Move : ArenaPlayer.MAGIC.Null, null, score));
        }
        for (int m = 0; m < pl.Magic.Length; ++m)
        {
            var mg      = pl.Magic[m].Id;
            switch (mg)
            {
                // Scores the total AttackValue of every enemy inside the archers' diamond. The
                // spell has no target tile, so move and from are both the caster's square.
                case ArenaPlayer.MAGIC.Archers:
                    score           = 0;
                    valid           = getArcherLocations(x, y, false);
                    for(int v = 0; v < valid.Count; ++v)
                    {
                        if(pieces[valid[v].x, valid[v].y])
                        {
                            if(pieces[valid[v].x, valid[v].y].Left != pl.Left)
                            {
                                score += pieces[valid[v].x, valid[v].y].AttackValue;
                            }
                        }
                    }
                    moves.Add(new AIMove(pl, new Vector2Int(x, y), new Vector2Int(x, y), ArenaPlayer.MAGIC.Archers, null, score));
                    break;
                case ArenaPlayer.MAGIC.Boost:
                    valid           = getValidUpgrade(pl.Left, false);
                    for (int v = 0; v < valid.Count; ++v)
                    {
                        // The caster's own square is skipped, so the AI never boosts itself.
                        if (valid[v] == new Vector2Int(x, y))
                            continue;
                        moves.Add(new AIMove(pl, new Vector2Int(valid[v].x, valid[v].y), new Vector2Int(x, y), ArenaPlayer.MAGIC.Boost, null, pieces[valid[v].x, valid[v].y].BoostValue));
                    }
                    break;
                case ArenaPlayer.MAGIC.Curse:
                    valid           = getValidTeamPieces(pl, true, false);
                    for (int v = 0; v < valid.Count; ++v)
                    {
                        moves.Add(new AIMove(pl, new Vector2Int(valid[v].x, valid[v].y), new Vector2Int(x, y), ArenaPlayer.MAGIC.Curse, null, pieces[valid[v].x, valid[v].y].CurseValue));
                    }
                    break;
                case ArenaPlayer.MAGIC.Heal:
                    score           = 0;
                    valid           = getValidTeamPieces(pl, false, false);
                    for (int v = 0; v < valid.Count; ++v)
                    {
                        // Scales HealValue by the fraction of HP missing. For example, Hp 5 of
                        // MaxHp 20 with a HealValue of 8 gives 15 / 20 × 8 = 6. A target at full
                        // HP scores 0.
                        score       = Mathf.RoundToInt(((float)pieces[valid[v].x, valid[v].y].MaxHp - pieces[valid[v].x, valid[v].y].Hp) / pieces[valid[v].x, valid[v].y].MaxHp * pieces[valid[v].x, valid[v].y].HealValue);
                        moves.Add(new AIMove(pl, new Vector2Int(valid[v].x, valid[v].y), new Vector2Int(x, y), ArenaPlayer.MAGIC.Heal, null, score));
                    }
                    break;
                case ArenaPlayer.MAGIC.Revive:
                    ArenaPlayer pieceToRevive   = pl.Left ? leftDead : rightDead;
                    // With nothing to revive, continue moves on to the piece's next spell without
                    // adding a candidate.
                    if (!pieceToRevive)
                        continue;

                    moves.Add(new AIMove(pl, new Vector2Int(x, y), new Vector2Int(x, y), ArenaPlayer.MAGIC.Revive, pieceToRevive, pieceToRevive.ReviveValue));
                    break;
                case ArenaPlayer.MAGIC.Flip:
                    valid           = getValidTeamPieces(pl, true, false, true);
                    for (int v = 0; v < valid.Count; ++v)
                    {
                        if (pieces[valid[v].x, valid[v].y])
                        {
                            moves.Add(new AIMove(pl, new Vector2Int(valid[v].x, valid[v].y), new Vector2Int(x, y), pl.Magic[m].Id, null, pieces[valid[v].x, valid[v].y].AttackValue));
                        }
                    }
                    break;
                // Project and Summon share the same candidates and scores: each enemy not on a
                // blessed tile, scored by its AttackValue.
                case ArenaPlayer.MAGIC.Project:
                case ArenaPlayer.MAGIC.Summon:
                    valid           = getValidTeamPieces(pl, true, false);
                    for (int v = 0; v < valid.Count; ++v)
                    {
                        if (pieces[valid[v].x, valid[v].y])
                        {
                            moves.Add(new AIMove(pl, new Vector2Int(valid[v].x, valid[v].y), new Vector2Int(x, y), pl.Magic[m].Id, null, pieces[valid[v].x, valid[v].y].AttackValue));
                        }
                    }
                    break;
                case ArenaPlayer.MAGIC.Trap:
                    valid           = getValidTrapLocation(false, false, false);
                    if (valid.Count > 0)
                    {
                        int p           = Random.Range(0, valid.Count);
                        // Offers a single random empty tile with a random score of 5, 6 or 7,
                        // because the integer Random.Range excludes its upper bound.
                        moves.Add(new AIMove(pl, new Vector2Int(valid[p].x, valid[p].y), new Vector2Int(x, y), ArenaPlayer.MAGIC.Trap, null, Random.Range(5, 8)));
                    }
                    break;
                // Bless is scored on the caster's own pieces that are not cursed, using
                // CurseValue. The move targets that piece's tile.
                case ArenaPlayer.MAGIC.Bless:
                    valid           = getValidTeamPieces(pl, false, false);
                    for (int v = 0; v < valid.Count; ++v)
                    {
                        if (!pieces[valid[v].x, valid[v].y].Cursed)
                            moves.Add(new AIMove(pl, new Vector2Int(valid[v].x, valid[v].y), new Vector2Int(x, y), ArenaPlayer.MAGIC.Bless, null, pieces[valid[v].x, valid[v].y].CurseValue));
                    }
                    break;
            }
        }
        return moves;
    }

    /// <summary>
    /// Each frame, makes the held piece hover and bob over its origin, and runs the turn timer.
    /// When the timer runs out, it drops any held piece and passes the turn.
    /// </summary>
    private void Update()
    {
        if(activePiece)
        {
            // The x and y terms are multiplied by zero, so only z moves. It swings between 0 and
            // −0.25 at a rate of 10 radians per second.
            activePiece.transform.position  = tiles.GetPosition(pickUpX, pickUpY) + new Vector3(0.0f * Mathf.Cos(activePieceTime * 25.0f), 0.0f * Mathf.Sin(activePieceTime * 16.0f), -Mathf.Abs(0.25f * Mathf.Sin(activePieceTime * 10.0f)));
            activePieceTime                 += Time.deltaTime;
        }
        else
        {
            activePieceTime                 = 0.0f;
        }

        // The timer only falls while timed is on and no turn is resolving, so expiry can only
        // happen during open play.
        if (timer < 0.0f)
        {
            if (activePiece)
            {
                // The held piece returns to its origin. After a spell choice it is already there,
                // and writing it again is harmless.
                pieces[pickUpX, pickUpY]    = activePiece;
                activePiece                 = null;
                activeMagic                 = ArenaPlayer.MAGIC.Move;
                validPlacement.Clear();
                tiles.ClearHL();
                // the magic menu took the tiles' input: give it back, once
                tileSelection.onPress       -= Tiles_onPress;
                tileSelection.onMove        -= Tiles_onMove;
                tileSelection.onPress       += Tiles_onPress;
                tileSelection.onMove        += Tiles_onMove;
            }
            leftTimerText.text              = "";
            rightTimerText.text             = "";

            timer                           = maxTimer;
            doLayout();

            // Unlike turnOver, expiry passes the turn without resolving bonuses, traps, curses or
            // deaths, and without incrementing turns.
            leftTurn = !leftTurn;
            if (OnTurn != null)
            {
                OnTurn(leftTurn, leftTurn ? king1Location : king2Location);
            }
        }

        if (timed)
        {
            leftTimerText.color     = PlayerColor.Player1;
            rightTimerText.color    = PlayerColor.Player2;
            // The countdown text appears only for the side to move and only under 11 seconds. The
            // "00.00" format shows 9.5 as "09.50".
            leftTimerText.text      = leftTurn && timer < 11.0f ? timer.ToString("00.00") : "";
            rightTimerText.text     = !leftTurn && timer < 11.0f ? timer.ToString("00.00") : "";

            if (!turnResolving)
                timer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Clears both countdown texts whenever settings change. Update redraws them on the next frame
    /// if timed is still on.
    /// </summary>
    private void Settings_OnChange(bool reload)
    {
        leftTimerText.text = "";
        rightTimerText.text = "";
    }

    /// <summary>
    /// Queues HP for turnOver to add, creating the entry at zero on the first award. Several awards
    /// in one turn add up, so a heal plus a revive on the same piece are summed.
    /// </summary>
    private void awardHp(ArenaPlayer p, int hp)
    {
        if(!hpBonus.ContainsKey(p))
        {
            hpBonus[p]      = 0;
        }
        hpBonus[p]  += hp;
    }

    /// <summary>
    /// Queues XP for turnOver in the same way as awardHp. A Boost of MaxXp plus a move's 2 on the
    /// same piece add up.
    /// </summary>
    private void awardXp(ArenaPlayer p, int xp)
    {
        if (!xpBonus.ContainsKey(p))
        {
            xpBonus[p]       = 0;
        }
        xpBonus[p]          += xp;
    }

    /// <summary>
    /// Replaces the piece at (x, y) with a new instance of its UpgradePath on the same side. It
    /// carries over the fact that the piece has already moved, but not its HP or XP.
    /// </summary>
    private void upgradePlayer(int x, int y)
    {
        ArenaPlayer newPiece  = Instantiate(pieces[x, y].UpgradePath, transform);
        if (!pieces[x, y].InitialMovesAvail)
            newPiece.Moved();
        if(!pieces[x, y].Left)
            newPiece.FlipRight();
        playSplode(levelUp, x, y);
        Destroy(pieces[x, y].gameObject);
        pieces[x, y]            = newPiece;
        setPlayerUI(pieces[x, y]);

        doLayout();
    }

    private void playSplode(ParticleSystem ps, int x, int y)
    {
        cameraShader.BoostIntensity(2.25f, 0.35f);
        // The burst spawns at the piece's position as a child of the board and takes the start
        // colour of the piece's sprite. The piece must still be in the grid when this is called.
        ParticleSystem.MainModule main  = Instantiate(ps, pieces[x, y].transform.position, Quaternion.identity, transform).main;
        main.startColor = new ParticleSystem.MinMaxGradient(pieces[x, y].Sprite.startColor);
    }
}
