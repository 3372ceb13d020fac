/*
 * Spawns two instances of each configured piece, the first as created and the second flipped with
 * FlipRight, announcing each one through OnAdd, then asks both sides for a player through
 * OnPlayerRequest. Kill counter and arena events update two name labels and two player panels,
 * with index 0 for the left side and 1 for the right. Each battle end takes one piece from the
 * loser's side. While both sides still have pieces it requests a replacement for that side;
 * otherwise it returns to the main menu after five seconds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ArenaController : MonoBehaviour
{
    [SerializeField]
    private ArenaPlayer[] pf_Pieces;

    [SerializeField]
    private PlayerUI[] playerUI;

    [SerializeField]
    private HelpText helpText;

    [SerializeField]
    private KillCounter[] killCounter;

    [SerializeField]
    private TMP_Text[] playerName;

    /// <summary>
    /// Pieces remaining per side. Both start at the prefab count because each prefab is spawned
    /// once per side, and only battle ends lower them.
    /// </summary>
    private int rightCount, leftCount;

    public delegate void AddPlayerHandler(ArenaPlayer ap);
    public static event AddPlayerHandler OnAdd;
    public delegate void OnPlayerRequestHandler(bool left);
    public static event OnPlayerRequestHandler OnPlayerRequest;

    //Spawns each of the pieces for both sides
    private System.Collections.IEnumerator Start()
    {
        playerUI[0].gameObject.SetActive(false);
        playerUI[1].gameObject.SetActive(false);

        playerName[0].text = "";
        playerName[1].text = "";

        // Spawning starts after one second and yields a frame after each instance, so listeners on
        // OnAdd receive the pieces one per frame.
        yield return new WaitForSeconds(1);
        // For example, three prefabs produce six instances, and each side starts with a count of
        // 3.
        leftCount = rightCount = pf_Pieces.Length;
        ArenaPlayer ap;
        for (int i = 0; i < pf_Pieces.Length; i++)
        {
            ap = Instantiate(pf_Pieces[i], transform);
            if (OnAdd != null)
            {
                OnAdd(ap);
            }
            yield return null;
            ap = Instantiate(pf_Pieces[i], transform);
            ap.FlipRight();
            if (OnAdd != null)
            {
                OnAdd(ap);
            }
            yield return null;
        }
        yield return new WaitForSeconds(0.7f);
        // The argument says which side should supply a player, true meaning left, as in the battle
        // end handler. Left is asked first, then right.
        if (OnPlayerRequest != null)
        {
            OnPlayerRequest(true);
        }
        if (OnPlayerRequest != null)
        {
            OnPlayerRequest(false);
        }
    }


    private void OnEnable()
    {
        killCounter[0].onReviveSelect += onSelectLeft;
        killCounter[1].onReviveSelect += onSelectRight;
        KillCounter.onArenaSelect += KillCounter_onArenaSelect;
        Arena.OnArenaBattleEnd += Arena_OnArenaBattleEnd;
    }

    private void OnDisable()
    {
        killCounter[0].onReviveSelect -= onSelectLeft;
        killCounter[1].onReviveSelect -= onSelectRight;
        KillCounter.onArenaSelect -= KillCounter_onArenaSelect;
        Arena.OnArenaBattleEnd -= Arena_OnArenaBattleEnd;
    }


    /// <summary>
    /// The name label shows the selected piece, or is cleared when the selection is null or
    /// destroyed. The x and y coordinates play no part in the label.
    /// </summary>
    private void onSelectLeft(ArenaPlayer pl, int x, int y)
    {
        if (pl)
        {
            playerName[0].text = pl.PieceName;
        }
        else
        {
            playerName[0].text = "";
        }
    }

    private void onSelectRight(ArenaPlayer pl, int x, int y)
    {
        if (pl)
        {
            playerName[1].text = pl.PieceName;
        }
        else
        {
            playerName[1].text = "";
        }
    }

    /// <summary>
    /// A piece chosen for the arena is placed in its side's panel, and that side's name label is
    /// cleared.
    /// </summary>
    private void KillCounter_onArenaSelect(ArenaPlayer pl)
    {
        playerUI[pl.Left ? 0 : 1].SetPlayer(pl, false);
        playerName[pl.Left ? 0 : 1].text = "";
    }

    /// <summary>
    /// For example, with counts of left 2 and right 1, a right-side loss drops rightCount to 0, so
    /// the game ends instead of requesting another right player.
    /// </summary>
    private void Arena_OnArenaBattleEnd(ArenaPlayer loser)
    {
        playerUI[loser.Left ? 0 : 1].gameObject.SetActive(false);

        if(loser.Left)
        {
            leftCount--;
        }
        else
        {
            rightCount--;
        }

        if (rightCount > 0 && leftCount > 0)
        {
            if (OnPlayerRequest != null)
            {
                OnPlayerRequest(loser.Left);
            }
        }
        else
        {
            StartCoroutine(gameOver());
        }
    }

    System.Collections.IEnumerator gameOver()
    {
        yield return new WaitForSeconds(5);
        SceneManager.LoadScene("MainMenu");
    }

}
