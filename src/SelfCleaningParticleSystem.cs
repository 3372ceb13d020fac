/*
 * Destroys its own game object on the first frame its particle system is not playing, so the
 * system must already be playing by the first Update or the object disappears at once.
 */
using UnityEngine;

public class SelfCleaningParticleSystem : MonoBehaviour
{
    private ParticleSystem p;

    private void Start()
    {
        p = GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        if (!p.isPlaying)
            Destroy(gameObject);
    }
}
