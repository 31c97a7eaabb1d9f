/*
 * Serializable pair of a minimum health value and a particle system.
 */
using UnityEngine;

[System.Serializable]
public struct DamageEffect
{
    public float minHealth;
    public ParticleSystem particleSystem;
}
