/*
 * Shows a set of child line renderers as a reticle, tinted in its owning player's colour, while
 * that player is in a fight. Start finds the owning ArenaPlayer and the child lines and hides the
 * lines. Once the reticle setting is on, board battles or arena selections that involve this
 * player show the lines and start a per-frame loop. That loop keeps their colour up to date and
 * hides them once the player's Hp reaches zero. Any arena battle hides them again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AreaPlayerReticle : MonoBehaviour
{
    /// <summary>
    /// All LineRenderers found under this object; the first one's active state is what keeps the
    /// update loop running.
    /// </summary>
    LineRenderer[] line;

    ArenaPlayer player;

    /// <summary>
    /// When true, the reticle's world rotation is reset every frame, so it stays upright however
    /// the parent turns.
    /// </summary>
    [SerializeField]
    bool rotationLock;

    // Start is called before the first frame update
    void Start()
    {

        player = GetComponentInParent<ArenaPlayer>();

        // The lines start hidden and are shown only by the battle and selection handlers below.
        line = GetComponentsInChildren<LineRenderer>();

        for(int i = 0; i < line.Length; ++i) line[i].gameObject.SetActive(false);
    }

    IEnumerator UpdateReticlePosition()
    {
        // The loop ends by itself once the first line is deactivated, whether by the Hp check
        // below, Arena_OnBattle or OnDisable; with no lines it never runs.
        while(line.Length > 0 && line[0].gameObject.activeInHierarchy)
        {
            if(rotationLock) transform.rotation = Quaternion.identity;
            if (player.Hp > 0)
            {
                // The left player gets the first player's sprite colour and the other player the
                // second's, read every frame so colour changes show up at once.
                for (int i = 0; i < line.Length; ++i) line[i].startColor = line[i].endColor = (player.Left ? PlayerColor.Player1Sprite : PlayerColor.Player2Sprite);
            }
            else
            {
                for (int i = 0; i < line.Length; ++i) line[i].gameObject.SetActive(false);
            }

            yield return null;
        }
    }

    private void OnEnable()
    {
        // The handlers are subscribed only when the reticle setting is on, so with it off the
        // lines stay hidden.
        if (GameSettings.Reticle)
        {
            Board.OnBattle += Board_OnBattle;
            Arena.OnBattle += Arena_OnBattle;
            KillCounter.onArenaSelect += KillCounter_onArenaSelect;
        }
    }


    private void OnDisable()
    {
        for (int i = 0; i < line.Length; ++i) line[i].gameObject.SetActive(false);

        // Removing a handler that was never added does nothing in C#, so this runs whether or not
        // OnEnable subscribed.
        Board.OnBattle -= Board_OnBattle;
        Arena.OnBattle -= Arena_OnBattle;
        KillCounter.onArenaSelect -= KillCounter_onArenaSelect;
    }

    private void KillCounter_onArenaSelect(ArenaPlayer pl)
    {
        // Compares GameObjects so that only the reticle belonging to the selected player reacts.
        if (pl.gameObject == player.gameObject)
        {
            for (int i = 0; i < line.Length; ++i) line[i].gameObject.SetActive(true);
            StartCoroutine(UpdateReticlePosition());
        }
    }

    private void Arena_OnBattle(ArenaPlayer winner, ArenaPlayer loser)
    {
        if(line.Length > 0 && line[0].gameObject.activeInHierarchy)
        {
            for (int i = 0; i < line.Length; ++i) line[i].gameObject.SetActive(false);
        }
    }

    private void Board_OnBattle(ArenaPlayer p1, ArenaPlayer p2)
    {
        // Reacts if this reticle's player is either side of the battle.
        if (p1.gameObject == player.gameObject || p2.gameObject == player.gameObject)
        {
            for (int i = 0; i < line.Length; ++i) line[i].gameObject.SetActive(true);
            StartCoroutine(UpdateReticlePosition());
        }
    }

}
