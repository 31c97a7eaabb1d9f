using UnityEngine;

//A simple component for destroying explosion particle systems after they've finished playing
//With dynamically changing linear fade out light
public class EffectFade : MonoBehaviour
{
    private float elapsed;

    public float duration = 1;

    private Light _light;
    private float intensity;

	/// <summary>
	/// Particle systems are stopped on start so existing particles fade out without new ones
	/// spawning.
	/// </summary>
	void Start ()
	{
        _light = GetComponentInChildren<Light>();
        if (_light != null)
	    {
	        intensity = _light.intensity;
	    }

        ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
	    foreach(ParticleSystem system in particles) {
	        system.Stop();
	    }
	}
	
	// Update is called once per frame
	void Update ()
	{
	    // Destroy runs one frame after elapsed reaches duration. Destruction itself happens at the
	    // end of that frame.
	    if (elapsed < duration)
	    {
	        elapsed += Time.deltaTime;
	    }
	    else
	    {
	        Destroy(gameObject);
	    }

        // Light intensity falls linearly to zero. For example, at half the duration it is at 50%
        // of the start value.
        float ratio = Mathf.Clamp(1 - elapsed / duration, 0, 1);

	    if (_light != null)
	    {
	        _light.intensity = intensity * ratio;
	    }
	}
}
