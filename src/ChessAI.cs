/*
 * Plays one or both sides by writing simulated stick and button values into ChessInput for each
 * side whose LeftAI or RightAI flag is set, then learning where its cursor went from game events.
 * On the board, TileSet.OnReady asks Board.GetAIMove for a move, and doMove steers the cursor to
 * the source tile, an optional magic and the destination. Battles start from Board.OnBattle or
 * KillCounter.onArenaSelect and run doBattle for movement alongside doBattleWeapon for aiming,
 * until a piece dies. Event handlers write current, currentMagic and currentReviveTarget, and the
 * coroutines poll those fields, so their loops end only when the game echoes a selection back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChessAI : MonoBehaviour
{
    [SerializeField] private Board board;
    [SerializeField] private TileSelection tileSelection;
    [SerializeField] private PlayerUI[] playerUI;
    [SerializeField] private KillCounter[] killCounter;

    /// <summary>
    /// Cursor tile as last reported by TileSet.OnReady or tileSelection.onMove. doMove steers until
    /// this equals its target.
    /// </summary>
    private Vector2Int current;
    private ArenaPlayer currentReviveTarget;
    private ArenaPlayer.MAGIC currentMagic;

    /// <summary>
    /// Whose turn it is, copied from Board.OnTurn. doMove steers with this side, and Board_OnBattle
    /// uses it to pair pieces with sides.
    /// </summary>
    private bool left = true;
    private ArenaPlayer arenaLeftPlayer;
    private ArenaPlayer arenaRightPlayer;

    private void OnEnable()
    {
        Board.OnBattle += Board_OnBattle;
        Board.OnTurn += Board_OnTurn;
        TileSet.OnReady += TileSet_OnReady;
        if (tileSelection)
        {
            tileSelection.onMove += TileSelection_onMove;
        }
        playerUI[0].onMagicSelect += PlayerUI_onMagicSelect;
        playerUI[1].onMagicSelect += PlayerUI_onMagicSelect;
        killCounter[0].onReviveSelect += KillCounter_onReviveSelect;
        killCounter[1].onReviveSelect += KillCounter_onReviveSelect;
        KillCounter.onArenaSelect += KillCounter_onArenaSelect;
        ArenaController.OnPlayerRequest += ArenaController_OnPlayerRequest;
        // Zeroes both sticks for both sides and releases the button, so no simulated input remains
        // from an earlier run.
        ChessInput.SetAxis(ChessInput.Label.LEFT_X, false, 0);
        ChessInput.SetAxis(ChessInput.Label.LEFT_Y, false, 0);
        ChessInput.SetAxis(ChessInput.Label.RIGHT_X,      false, 0f);
        ChessInput.SetAxis(ChessInput.Label.RIGHT_Y,      false, 0f);
        ChessInput.SetAxis(ChessInput.Label.LEFT_X,       true, 0f);
        ChessInput.SetAxis(ChessInput.Label.LEFT_Y,       true, 0f);
        ChessInput.SetAxis(ChessInput.Label.RIGHT_X,      true, 0f);
        ChessInput.SetAxis(ChessInput.Label.RIGHT_Y,      true, 0f);
        ChessInput.SetButton(ChessInput.Label.BUTTON_0, false, false);
        ChessInput.SetButton(ChessInput.Label.BUTTON_0, true, false);
        // The release above raised the Up flag. Reading it here consumes that flag for an
        // AI-driven side, so the game sees no stray release.
        ChessInput.GetButtonUp(ChessInput.Label.BUTTON_0, false);
        ChessInput.GetButtonUp(ChessInput.Label.BUTTON_0, true);
    }

    /// <summary>
    /// Picks a revive target only for the requesting side, and only when that side is AI-driven.
    /// </summary>
    private void ArenaController_OnPlayerRequest(bool left)
    {
        if (ChessInput.LeftAI && left)
        {
            StartCoroutine(addArenaPlayer(left));
            print("rq lft");
        }
        if (ChessInput.RightAI && !left)
        {
            StartCoroutine(addArenaPlayer(left));
            print("rq right");
        }
    }

    private enum Direction
    {
        Left, Right, Up, Down
    }

    /// <summary>
    /// Makes 1 to 4 Left/Down tap pairs first, since Random.Range with int bounds excludes 5, so
    /// the pick varies. It then keeps tapping until KillCounter reports a revive target belonging
    /// to this side, and confirms. The parameter left shadows the field.
    /// </summary>
    private IEnumerator addArenaPlayer(bool left)
    {
        print(left);
        yield return new WaitForSeconds(1f);
        for (int i = Random.Range(1, 5); i > 0; i--)
        {
            yield return moveStick(Direction.Left, left);
            yield return moveStick(Direction.Down, left);
        }
        while (currentReviveTarget == null || currentReviveTarget.Left != left)
        {
            yield return moveStick(Direction.Left, left);
            if (currentReviveTarget == null || currentReviveTarget.Left != left)
            {
                yield return moveStick(Direction.Down, left);
            }
        }
        yield return pressButton(left);
    }

    private void KillCounter_onReviveSelect(ArenaPlayer pl, int x, int y)
    {
        currentReviveTarget = pl;
    }

    private void PlayerUI_onMagicSelect(ArenaPlayer.MAGIC magic, int index)
    {
        currentMagic = magic;
    }

    private void TileSelection_onMove(int id, int x, int y)
    {
        current.x = x;
        current.y = y;
    }

    /// <summary>
    /// On the left side's turn p1 goes to the left AI and p2 to the right; otherwise they are
    /// swapped. With both sides AI, two battle coroutines run at once, each writing its own side's
    /// sticks.
    /// </summary>
    private void Board_OnBattle(ArenaPlayer p1, ArenaPlayer p2)
    {
        if (left)
        {
            if (ChessInput.LeftAI) StartCoroutine(doBattle(p1, p2, true));
            if (ChessInput.RightAI) StartCoroutine(doBattle(p2, p1, false));
        } else
        {
            if (ChessInput.LeftAI) StartCoroutine(doBattle(p2, p1, true));
            if (ChessInput.RightAI) StartCoroutine(doBattle(p1, p2, false));
        }
    }

    private void OnDisable()
    {
        Board.OnBattle -= Board_OnBattle;
        Board.OnTurn -= Board_OnTurn;
        TileSet.OnReady -= TileSet_OnReady;
        if (tileSelection)
        {
            tileSelection.onMove -= TileSelection_onMove;
        }
        playerUI[0].onMagicSelect -= PlayerUI_onMagicSelect;
        playerUI[1].onMagicSelect -= PlayerUI_onMagicSelect;
        killCounter[0].onReviveSelect -= KillCounter_onReviveSelect;
        killCounter[1].onReviveSelect -= KillCounter_onReviveSelect;
        KillCounter.onArenaSelect -= KillCounter_onArenaSelect;
        ArenaController.OnPlayerRequest -= ArenaController_OnPlayerRequest;
        // Same reset as in OnEnable, so an AI side is left with centred sticks and a released
        // button.
        ChessInput.SetAxis(ChessInput.Label.LEFT_X, false, 0);
        ChessInput.SetAxis(ChessInput.Label.LEFT_Y, false, 0);
        ChessInput.SetAxis(ChessInput.Label.RIGHT_X, false, 0f);
        ChessInput.SetAxis(ChessInput.Label.RIGHT_Y, false, 0f);
        ChessInput.SetAxis(ChessInput.Label.LEFT_X, true, 0f);
        ChessInput.SetAxis(ChessInput.Label.LEFT_Y, true, 0f);
        ChessInput.SetAxis(ChessInput.Label.RIGHT_X, true, 0f);
        ChessInput.SetAxis(ChessInput.Label.RIGHT_Y, true, 0f);
        ChessInput.SetButton(ChessInput.Label.BUTTON_0, false, false);
        ChessInput.SetButton(ChessInput.Label.BUTTON_0, true, false);
        ChessInput.GetButtonUp(ChessInput.Label.BUTTON_0, false);
        ChessInput.GetButtonUp(ChessInput.Label.BUTTON_0, true);
    }

    /// <summary>
    /// Keeps the latest pick for each side. The fight starts once both picks exist and both have Hp
    /// above 0.
    /// </summary>
    private void KillCounter_onArenaSelect(ArenaPlayer pl)
    {
        if (pl.Left) arenaLeftPlayer = pl;
        else arenaRightPlayer = pl;
        if (arenaLeftPlayer && arenaLeftPlayer.Hp > 0 && arenaRightPlayer && arenaRightPlayer.Hp > 0)
        {
            if (ChessInput.LeftAI) StartCoroutine(doBattle(arenaLeftPlayer, arenaRightPlayer, true));
            if (ChessInput.RightAI) StartCoroutine(doBattle(arenaRightPlayer, arenaLeftPlayer, false));
        }
    }

    private void Board_OnTurn(bool leftTurn, Vector2Int v2i)
    {
        left = leftTurn;
    }

    /// <summary>
    /// A ready tile set resets the cursor position. If the side to move is AI-driven, it asks the
    /// board for a move, which arrives through moveReceived.
    /// </summary>
    private void TileSet_OnReady(int x, int y)
    {
        current.x = x;
        current.y = y;
        if (ChessInput.RightAI && !left)
        {
            StartCoroutine(board.GetAIMove(false, moveReceived));
        }
        if (ChessInput.LeftAI && left)
        {
            StartCoroutine(board.GetAIMove(true, moveReceived));
        }
    }

    private void moveReceived(Vector2Int move, Vector2Int from, ArenaPlayer.MAGIC magic, ArenaPlayer reviveTarget = null)
    {
        StartCoroutine(doMove(move, from, magic, reviveTarget));
    }

    /// <summary>
    /// One tap holds the left stick on one axis for 0.1 s, releases it, then waits 0.1 s at rest.
    /// Up writes -1 and Down +1 on LEFT_Y, matching doMove, which taps Up to lower current.y.
    /// </summary>
    private IEnumerator moveStick(Direction d, bool left)
    {
        ChessInput.Label label = ChessInput.Label.LEFT_X;
        int target = 0;
        switch (d)
        {
            case Direction.Left:
                label = ChessInput.Label.LEFT_X;
                target = -1;
                break;
            case Direction.Right:
                label = ChessInput.Label.LEFT_X;
                target = 1;
                break;
            case Direction.Up:
                label = ChessInput.Label.LEFT_Y;
                target = -1;
                break;
            case Direction.Down:
                label = ChessInput.Label.LEFT_Y;
                target = 1;
                break;
        }
        ChessInput.SetAxis(label, left, target);
        yield return new WaitForSeconds(0.1f);
        ChessInput.SetAxis(label, left, 0);
        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Waits 0.5 s, holds BUTTON_0 for 0.05 s, then releases and waits 0.5 s. In ChessInput the
    /// press raises the Down flag and the release raises the Up flag.
    /// </summary>
    private IEnumerator pressButton(bool left)
    {
        yield return new WaitForSeconds(0.5f);
        ChessInput.SetButton(ChessInput.Label.BUTTON_0, left, true);
        yield return new WaitForSeconds(0.05f);
        ChessInput.SetButton(ChessInput.Label.BUTTON_0, left, false);
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Steers with the turn field left rather than a parameter, so it acts for whichever side is
    /// moving.
    /// </summary>
    private IEnumerator doMove(Vector2Int move, Vector2Int from, ArenaPlayer.MAGIC magic, ArenaPlayer reviveTarget)
    {
        // Cleared first, so the magic loop below waits for a fresh onMagicSelect instead of a
        // value left from an earlier turn.
        currentMagic = ArenaPlayer.MAGIC.Null;
        yield return new WaitForSeconds(0.25f);
        // Each pass can tap both axes. For example, with the cursor at (5,2) and the source at
        // (3,4), one pass taps Left and then Down. The loop exits only once onMove or OnReady
        // reports the source tile.
        while (current != from)
        {
            if (current.x > from.x) yield return moveStick(Direction.Left, left);
            if (current.x < from.x) yield return moveStick(Direction.Right, left);
            if (current.y > from.y) yield return moveStick(Direction.Up, left);
            if (current.y < from.y) yield return moveStick(Direction.Down, left);
        }
        yield return pressButton(left);
        // With a magic, Down is tapped through the menu until PlayerUI reports the chosen magic,
        // which is then confirmed.
        if (magic != ArenaPlayer.MAGIC.Null) {
            while (currentMagic != magic)
            {
                yield return moveStick(Direction.Down, left);
            }
            yield return pressButton(left);
        }
        do
        {
            if (current.x > move.x) yield return moveStick(Direction.Left, left);
            if (current.x < move.x) yield return moveStick(Direction.Right, left);
            if (current.y > move.y) yield return moveStick(Direction.Up, left);
            if (current.y < move.y) yield return moveStick(Direction.Down, left);
        } while (current != move);
        // Revive cycles Left/Down through candidates until KillCounter reports the wanted target,
        // then confirms it. Archers skips the final press, and every other move confirms the
        // destination.
        if (magic == ArenaPlayer.MAGIC.Revive)
        {
            while (currentReviveTarget != reviveTarget)
            {
                yield return moveStick(Direction.Left, left);
                if (currentReviveTarget != reviveTarget)
                {
                    yield return moveStick(Direction.Down, left);
                }
            }
            yield return pressButton(left);
        }
        else if(magic != ArenaPlayer.MAGIC.Archers)
        {
            yield return pressButton(left);
        }
    }

    /// <summary>
    /// Steers the AI piece's left stick while doBattleWeapon aims the right stick in parallel. Both
    /// stop once either piece is destroyed or its Hp is 0 or less. The id argument selects which
    /// side's sticks are written.
    /// </summary>
    private IEnumerator doBattle(ArenaPlayer aiPiece, ArenaPlayer playerPiece, bool id)
    {
        yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
        StartCoroutine(doBattleWeapon(aiPiece, playerPiece, id));
        Vector3 pp = playerPiece.transform.localPosition;
        Vector2 aim = Vector2.zero;
        Vector2 newAim = Vector2.zero;
        // Strategy for a ranged piece: 0 heads for the opponent's position mirrored through the
        // local origin, 1 mirrors only y, and 2 mirrors only x. A melee piece ignores it and heads
        // straight for the opponent.
        int strat = Random.Range(0, 3);
        float t = 0;
        float startTime = Time.time;
        float nextStratTime = Random.Range(0.5f, 2.5f);
        while (playerPiece && playerPiece.Hp > 0 && aiPiece && aiPiece.Hp > 0)
        {
            pp = playerPiece.transform.localPosition;
            if (!aiPiece.Mele)
            {
                if (strat != 1) pp.x *= -1;
                if (strat != 2) pp.y *= -1;
                // A point too near the origin is replaced: within 2 units when the opponent is
                // melee, within 1 otherwise. The replacement gets each coordinate ±2, ±3 or ±4.
                // For example, an opponent at (0.5, 0.5) under strategy 0 maps to (-0.5, -0.5),
                // whose squared length of 0.5 is below 1.
                if (pp.sqrMagnitude < (playerPiece.Mele ? 4 : 1))
                {
                    pp.x = Random.Range(2, 5) * (Random.value < 0.5f ? -1 : 1);
                    pp.y = Random.Range(2, 5) * (Random.value < 0.5f ? -1 : 1);
                }
            }
            // The y component is the AI's y minus the target's, the reverse of x, so positive
            // stick y points toward lower local y. Jitter of up to 0.25 per axis keeps the path
            // inexact.
            newAim = new Vector2(pp.x - aiPiece.transform.localPosition.x, aiPiece.transform.localPosition.y - pp.y);
            newAim.x += Random.Range(-0.25f, 0.25f);
            newAim.y += Random.Range(-0.25f, 0.25f);
            newAim.Normalize();
            Vector2 transAim = aim;
            // Eases the stick from the last aim to the new one at 7 units per second, one step per
            // frame. MoveTowards lands exactly on the target, so the loop ends.
            while (Vector2.Distance(newAim, transAim) > Mathf.Epsilon)
            {
                transAim = Vector2.MoveTowards(transAim, newAim, 7 * Time.deltaTime);
                ChessInput.SetAxis(ChessInput.Label.LEFT_X, id, transAim.normalized.x);
                ChessInput.SetAxis(ChessInput.Label.LEFT_Y, id, transAim.normalized.y);
                yield return null;
            }
            ChessInput.SetAxis(ChessInput.Label.LEFT_X, id, newAim.x);
            ChessInput.SetAxis(ChessInput.Label.LEFT_Y, id, newAim.y);
            aim = newAim;
            yield return new WaitForSeconds(Random.Range(0.05f, 0.33f));
            // t holds the elapsed time from the previous pass, since it is updated after this
            // check. Once t passes the deadline, the strategy rotates 0→1→2→0 and a new deadline
            // 0.5 to 2.5 s later is drawn.
            if (nextStratTime < t)
            {
                strat = (strat + 1) % 3;
                nextStratTime = t + Random.Range(0.5f, 2.5f);
            }
            t = Time.time - startTime;
        }
        // Centres the stick when the fight ends, so the piece stops moving.
        ChessInput.SetAxis(ChessInput.Label.LEFT_X, id, 0);
        ChessInput.SetAxis(ChessInput.Label.LEFT_Y, id, 0);
    }

    /// <summary>
    /// A melee piece aims only within its MeleRange of the opponent and centres the stick
    /// otherwise. A ranged piece aims on every pass.
    /// </summary>
    private IEnumerator doBattleWeapon(ArenaPlayer aiPiece, ArenaPlayer playerPiece, bool id)
    {
        Vector2 newAim = Vector2.zero;
        Vector2 aim = Vector2.zero;
        float t;
        while (playerPiece && playerPiece.Hp > 0 && aiPiece && aiPiece.Hp > 0)
        {
            if (!aiPiece.Mele || Vector2.Distance(playerPiece.transform.localPosition, aiPiece.transform.localPosition) < aiPiece.MeleRange)
            {
                // Same y reversal as in doBattle, with smaller jitter of 0.1, faster easing of 15
                // units per second, and a hold of 0.05 to 0.15 s counted in frame time.
                newAim = new Vector2(playerPiece.transform.localPosition.x - aiPiece.transform.localPosition.x, aiPiece.transform.localPosition.y - playerPiece.transform.localPosition.y);
                newAim.x += Random.Range(-0.1f, 0.1f);
                newAim.y += Random.Range(-0.1f, 0.1f);
                newAim.Normalize();
                Vector2 transAim = aim;
                while (Vector2.Distance(newAim, transAim) > Mathf.Epsilon)
                {
                    transAim = Vector2.MoveTowards(transAim, newAim, 15 * Time.deltaTime);
                    ChessInput.SetAxis(ChessInput.Label.RIGHT_X, id, transAim.normalized.x);
                    ChessInput.SetAxis(ChessInput.Label.RIGHT_Y, id, transAim.normalized.y);
                    yield return null;
                }
                aim = newAim;
                ChessInput.SetAxis(ChessInput.Label.RIGHT_X, id, aim.x);
                ChessInput.SetAxis(ChessInput.Label.RIGHT_Y, id, aim.y);
                t = Random.Range(0.05f, 0.15f);
                while (t > 0)
                {
                    t -= Time.deltaTime;
                    yield return null;
                }
            }
            else
            {
                ChessInput.SetAxis(ChessInput.Label.RIGHT_X, id, 0);
                ChessInput.SetAxis(ChessInput.Label.RIGHT_Y, id, 0);
            }
            yield return null;
        }
        // After the fight, pauses 0.25 s, then spends 2 s tracing the right stick along cos(6t),
        // sin(8t) before centring it.
        yield return new WaitForSeconds(0.25f);
        t = 0;
        while (t < 2)
        {
            ChessInput.SetAxis(ChessInput.Label.RIGHT_X, id, Mathf.Cos(t * 6));
            ChessInput.SetAxis(ChessInput.Label.RIGHT_Y, id, Mathf.Sin(t * 8));
            yield return null;
            t += Time.deltaTime;
        }
        ChessInput.SetAxis(ChessInput.Label.RIGHT_X, id, 0);
        ChessInput.SetAxis(ChessInput.Label.RIGHT_Y, id, 0);
    }
}
