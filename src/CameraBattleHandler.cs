/*
 * Pans this object between a board position and an arena position: a battle raised by Board moves
 * it to the arena, and one raised by Arena moves it back. Subscribing happens in OnEnable and
 * unsubscribing in OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraBattleHandler : MonoBehaviour
{
    [SerializeField] private Vector3 BoardPosition;
    [SerializeField] private Vector3 ArenaPosition;

    private void OnEnable()
    {
        Board.OnBattle += Board_OnBattle;
        Arena.OnBattle += Arena_OnBattle;
    }

    private void OnDisable()
    {
        Board.OnBattle -= Board_OnBattle;
        Arena.OnBattle -= Arena_OnBattle;
    }

    private void Arena_OnBattle(ArenaPlayer p1, ArenaPlayer p2)
    {
        StartCoroutine(changeScene(ArenaPosition, BoardPosition, p1));
    }

    private void Board_OnBattle(ArenaPlayer p1, ArenaPlayer p2)
    {
        StartCoroutine(changeScene(BoardPosition, ArenaPosition));
    }

    private IEnumerator changeScene(Vector3 from, Vector3 to, ArenaPlayer pl = null)
    {
        // Twenty fixed-update steps at fraction (i+1)/20, which is 0.05 on the first step and
        // exactly 1 on the last, so the pan ends on 'to'.
        for (int i = 0; i < 20; i++)
        {
            transform.position = Vector3.Lerp(from, to, (i + 1) / 20f);
            // Only the return from the arena passes a player. Its object is switched off on step
            // 18 and on again on step 19, so Unity's disable and enable callbacks run on it.
            if(pl && i == 18)
            {
                pl.gameObject.SetActive(false);
            }
            if(pl && i == 19)
            {
                pl.gameObject.SetActive(true);
            }
            yield return new WaitForFixedUpdate();
        }
    }
}
