/*
 * Fades out an effect before it is removed. Start stops its particle systems and records the light
 * intensity, scale, trail times and flare scale. Each Update then shrinks all of these linearly to
 * zero over minLife seconds. After minLife, once no particle system is alive, it restores the
 * originals, calls OnRemoveComplete and removes only this component; without a callback the whole
 * object is destroyed.
 */
using UnityEngine;
using System;

public class SmoothRemove : MonoBehaviour
{
    public float minLife = 0.5f;

    public Action OnRemoveComplete { get; set; }

    private float age;
    private ParticleSystem[] particleSystems;
    private TrailRenderer[] trailRenderers;
    /// <summary>
    /// Original trail times, matched by index to trailRenderers.
    /// </summary>
    private float[] normalTrailTimes;

    private Light _light;
    private float normalLightIntensity;

    private Vector3 normalScale;
    private ProFlare flare;
    private float flareScale;

    void Start()
    { 
        particleSystems = GetComponentsInChildren<ParticleSystem>();
        foreach(var particleSystem in particleSystems)
        {
            particleSystem.Stop();
        }

        _light = GetComponentInChildren<Light>();
        if (_light != null)
        {
            normalLightIntensity = _light.intensity;
        }

        normalScale = transform.localScale;

        trailRenderers = GetComponentsInChildren<TrailRenderer>();
        normalTrailTimes = new float[trailRenderers.Length];
        for (var i = 0; i < trailRenderers.Length; ++i)
        {
            normalTrailTimes[i] = trailRenderers[i].time;
        }

        flare = GetComponentInChildren<ProFlare>();
        if (flare != null)
        {
            flareScale = flare.GlobalScale;
        }
    }

    void Update ()
    {
        var anyAlive = false;

        age += Time.deltaTime;
        // Example: minLife 0.5 at age 0.2 gives 0.6, and from age 0.5 on it gives 0.
        var mult = Mathf.Clamp(1 - (age / minLife), 0, 1);

        if (_light != null)
        {
            _light.intensity = normalLightIntensity * mult;
        }

        transform.localScale = new Vector3(normalScale.x * mult, normalScale.y * mult, normalScale.z * mult);

        for (var i = 0; i < trailRenderers.Length; ++i)
        {
            trailRenderers[i].time = normalTrailTimes[i] * mult;
        }

        if (flare != null)
        {
            flare.GlobalScale = flareScale * mult;
        }

        // Particles are checked only after minLife, so removal waits for already emitted particles
        // to die out.
        if (age < minLife) anyAlive = true;
        else
        {
            foreach(var particleSystem in particleSystems)
            {
                if (particleSystem.IsAlive())
                {
                    anyAlive = true;
                }
            }
        }

        if (!anyAlive)
        {
            if (OnRemoveComplete != null)
            {
                // Restored first, so the callback gets the object back at full scale and intensity
                // with its particles restarted.
                Reset();
                OnRemoveComplete();
                Destroy(this);
            }
            else
            {
                Debug.LogWarning(this + " did not have an OnRemoveComplete action");
                Destroy(gameObject);
            }
        }
	}

    void OnDisable()
    {
        // Disabling ends the fade early, restoring the originals and removing the component
        // without calling OnRemoveComplete.
        Reset();
        Destroy(this);
    }

    /// <summary>
    /// Null checks on the arrays cover a call before Start has run, when the light, flare and scale
    /// were neither stored nor changed.
    /// </summary>
    public void Reset()
    {
        if (_light != null)
        {
            _light.intensity = normalLightIntensity;
        }

        if (particleSystems != null)
        {
            foreach (var particleSystem in particleSystems)
            {
                particleSystem.Clear();
                particleSystem.Play();
            }
        }

        if (particleSystems != null)
        {
            transform.localScale = normalScale;
        }

        if (trailRenderers != null)
        {
            for (var i = 0; i < trailRenderers.Length; ++i)
            {
                trailRenderers[i].Clear();
                trailRenderers[i].time = normalTrailTimes[i];
            }
        }

        if (flare != null)
        {
            flare.GlobalScale = flareScale;
        }
    }

}
