/*
 * Plays the sound effects that Board, PlayerUI and KillCounter raise through their static OnSFX
 * events, and listens only while enabled. The numeric value of each SFX_ID indexes clips, so clips
 * must follow the enum's order; an index past the end or an empty slot plays nothing.
 */
using UnityEngine;

public class AudioClipPlayer : MonoBehaviour
{
    public enum SFX_ID
    {
        UI_Move,
        Left_Move,
        Right_Move,
        Bonus_HP,
        Bonus_XP,
        Archer_Shot
    }

    [SerializeField] private AudioClip[] clips;

    private AudioSource source;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    private void OnEnable()
    {
        Board.OnSFX += play;
        PlayerUI.OnSFX += play;
        KillCounter.OnSFX += play;
    }

    private void OnDisable()
    {
        Board.OnSFX -= play;
        PlayerUI.OnSFX -= play;
        KillCounter.OnSFX -= play;
    }

    private void play(SFX_ID id)
    {
        int i = (int)id;
        if (source && clips != null && i < clips.Length && clips[i])
            source.PlayOneShot(clips[i]);
    }
}
