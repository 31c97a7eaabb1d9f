/*
 * Keeps a ProFlare flare's GlobalScale proportional to a light's intensity relative to their
 * starting values, so a light dimmed to half its starting intensity halves the flare's starting
 * scale.
 */
using UnityEngine;

public class FlareLight : MonoBehaviour
{
    public Light sourceLight;

    private ProFlare _flare;

    private float scale;
    private float startFlareScale;
    private float startLightIntensity;

    void Start()
    {
        _flare = GetComponent<ProFlare>();
        startFlareScale = _flare.GlobalScale;
        startLightIntensity = sourceLight.intensity;
        scale = startFlareScale;
    }

    void Update()
    {
        scale = sourceLight.intensity/startLightIntensity * startFlareScale;
        _flare.GlobalScale = scale;
    }
}
