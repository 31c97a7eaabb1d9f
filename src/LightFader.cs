/*
 * Drives a light's intensity by a curve over time. Each frame it scales the starting intensity by
 * the curve at timer / duration, holding it full when duration is not positive. Recommission
 * restarts the timer for pooled reuse.
 */
using UnityEngine;

public class LightFader : MonoBehaviour, IPoolableComponent
{
    public float duration;
    public AnimationCurve curve;
    private float normalIntensity;

    private float timer;

    private Light _light;

    private void Start()
    {
        _light = GetComponent<Light>();
        normalIntensity = _light.intensity;
    }

    private void Update()
    {
        timer += Time.deltaTime;

        float intensity = 1;

        if (duration > 0)
        {
            intensity = curve.Evaluate(timer/duration);
        }

	    _light.intensity = intensity * normalIntensity;
    }

    public void Recommission()
    {
        timer = 0;
        if (_light != null)
        {
            _light.intensity = normalIntensity;
        }
    }
}
