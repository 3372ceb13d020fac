/*
 * Runs the real-time duels between pieces. Board.OnBattle starts a one-off duel between attacker
 * and defender. In arena mode, KillCounter.onArenaSelect places the chosen fighter on its side,
 * and a duel starts once both sides hold a living fighter and none is running. A duel moves both
 * fighters into the arena, calls Fight on each and waits until one is dead or destroyed. It then
 * stops both and waits a second before reporting: board duels raise OnBattle, and arena duels
 * clear the loser's slot, raise OnArenaBattleEnd and destroy the loser.
 */
using System.Collections;
using UnityEngine;

public class Arena : MonoBehaviour
{
    public delegate void BattleHandler(ArenaPlayer winner, ArenaPlayer loser);
    public delegate void ArenaBattleEndHandler(ArenaPlayer loser);

    public static event BattleHandler OnBattle;
    public static event ArenaBattleEndHandler OnArenaBattleEnd;

    [SerializeField] private Vector2 bounds;
    [SerializeField] private float startX;

    // arena mode: the fighter each side has in the arena
    private ArenaPlayer leftFighter;
    private ArenaPlayer rightFighter;
    private bool arenaDuel;

    private void OnEnable()
    {
        Board.OnBattle += Board_OnBattle;
        KillCounter.onArenaSelect += KillCounter_onArenaSelect;
    }

    private void OnDisable()
    {
        Board.OnBattle -= Board_OnBattle;
        KillCounter.onArenaSelect -= KillCounter_onArenaSelect;
    }

    private void Board_OnBattle(ArenaPlayer attacker, ArenaPlayer defender)
    {
        StartCoroutine(duel(attacker, defender, false));
    }

    private void KillCounter_onArenaSelect(ArenaPlayer pl)
    {
        if (!pl)
            return;
        place(pl);
        if (pl.Left)
            leftFighter = pl;
        else
            rightFighter = pl;
        if (!arenaDuel && leftFighter && rightFighter && leftFighter.Hp > 0 && rightFighter.Hp > 0)
        {
            arenaDuel = true;
            StartCoroutine(duel(leftFighter, rightFighter, true));
        }
    }

    private void place(ArenaPlayer pl)
    {
        pl.transform.parent = transform;
        pl.transform.localRotation = Quaternion.identity;
        pl.transform.localScale = Vector3.one;
        // Left fighters start at -startX and right ones at +startX; with the scenes' startX of 3
        // that is x -3 and 3, inside the bounds of 5.
        pl.transform.localPosition = new Vector3(pl.Left ? -startX : startX, 0, 0);
    }

    private IEnumerator duel(ArenaPlayer a, ArenaPlayer b, bool arenaMode)
    {
        place(a);
        place(b);
        a.Fight(b, bounds);
        b.Fight(a, bounds);
        while (a && b && a.Hp > 0 && b.Hp > 0)
            yield return null;
        if (a)
            a.StopFight();
        if (b)
            b.StopFight();
        // longer than one pass of ChessAI.doBattle's loop (its turn of the stick, up to 2/7 s, then a wait of
        // up to 0.33 s), so that its duel coroutines see the 0 HP and stop before the loser's HP is restored
        yield return new WaitForSeconds(1f);
        // Cleared before the destroyed-fighter check, so a duel that lost a fighter still lets the
        // next arena selection start one.
        arenaDuel = false;
        if (!a || !b)
            yield break;

        // If both fell to 0 HP, b counts as the winner: the defender on the board, the right
        // fighter in the arena.
        ArenaPlayer winner = a.Hp > 0 ? a : b;
        ArenaPlayer loser = winner == a ? b : a;
        if (!arenaMode)
        {
            if (OnBattle != null)
                OnBattle(winner, loser);
            yield break;
        }

        if (loser == leftFighter)
            leftFighter = null;
        if (loser == rightFighter)
            rightFighter = null;
        if (OnArenaBattleEnd != null)
            OnArenaBattleEnd(loser);
        Destroy(loser.gameObject);
    }
}
