using System.Collections;
using UnityEngine;

/// <summary>
/// An effect of a creature's attack (Creature.AttackStartVFX, AttackHitVFX). Run shows the Prefab
/// at a place, removes it after Duration, and returns once the effect has had its time, so the
/// attack waits for it.
/// </summary>
public class VisualEffect : MonoBehaviour
{
    public GameObject Prefab;
    /// <summary>
    /// Added to the position, turned with the rotation.
    /// </summary>
    public Vector3 Offset;
    /// <summary>
    /// Seconds the spawned effect stays.
    /// </summary>
    public float Duration = 1f;
    /// <summary>
    /// Seconds Run waits before it returns; a negative value waits the whole Duration.
    /// </summary>
    public float WaitTime = -1f;

    /// <summary>
    /// Plays the effect where this component is, e.g. on the attacker it belongs to.
    /// </summary>
    public IEnumerator Run()
    {
        return Run(transform.position, transform.rotation);
    }

    public IEnumerator Run(Vector3 position, Quaternion rotation)
    {
        if (Prefab != null)
        {
            var effect = Instantiate(Prefab, position + rotation * Offset, rotation) as GameObject;
            if (effect != null)
                Destroy(effect, Mathf.Max(0f, Duration));
        }

        float wait = WaitTime >= 0f ? WaitTime : Duration;
        if (wait > 0f)
            yield return new WaitForSeconds(wait);
    }
}
