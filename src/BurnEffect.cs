/*
 * Turns damage particle effects on or off from a health ratio. Awake caches each effect's emission
 * module in a parallel array, and setting HealthRatio enables emission for every effect whose
 * minHealth is at or above the new value and disables the rest.
 */
using System.Collections.Generic;
using UnityEngine;

public class BurnEffect : MonoBehaviour
{
    public List<DamageEffect> damageEffects;
    private ParticleSystem.EmissionModule[] emissions;

    private void Awake()
    {
        // Indices must line up with damageEffects, so the list must not change length after Awake.
        emissions = new ParticleSystem.EmissionModule[damageEffects.Count];
        for (int i = 0; i < damageEffects.Count; i++)
        {
            emissions[i] = damageEffects[i].particleSystem.emission;
        }
    }

    private float _ratio;

    public float HealthRatio
    {
        set
        {
            if (_ratio != value)
            {
                for (int i = 0; i < damageEffects.Count; i++)
                {
                    var effect = damageEffects[i];
                    var emission = emissions[i];

                    // Example: minHealth 0.5 with a ratio of 0.4 enables emission, while a ratio
                    // of 0.6 disables it.
                    if (value > effect.minHealth)
                    {
                        emission.enabled = false;
                    }
                    else
                    {
                        emission.enabled = true;
                    }
                }
                

                _ratio = value;
            }
        }
    }
}
