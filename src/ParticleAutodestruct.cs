/*
 * Removes a particle effect once it has played out. Update waits until any child system has
 * particles, then checks each frame whether any is still alive. When none is and the timer exceeds
 * minLife, it returns the object to its pool or destroys it. Recommission clears and replays the
 * systems for reuse.
 */
using UnityEngine;

public class ParticleAutodestruct : MonoBehaviour, IPoolableComponent
{
    public float minLife;

    public float maxLife;

    private PooledObject pooled;
    private ParticleSystem[] particleSystems;

    private bool started;

    private float timer;

    public GameObject GameObject { get { return gameObject; } }

    private void Awake()
    {
        pooled = GetComponent<PooledObject>();
        particleSystems = GetComponentsInChildren<ParticleSystem>();
        if (particleSystems.Length == 0) {
            Debug.LogWarning(this + " not attached to a particle system.");
            enabled = false;
        }
    }

    void Update ()
    {
        timer += Time.deltaTime;
        
        if (!started) {
            foreach (ParticleSystem ps in particleSystems) {
                if (ps.particleCount > 0) {
                    started = true;
                }
            }
        }
        else {
            bool alive = false;

            foreach(ParticleSystem ps in particleSystems) {
				if (ps.IsAlive()) {
                    alive = true;
                }
            }

            // maxLife is checked only after particles have appeared and is ignored when zero or
            // less.
            if (maxLife > 0 && timer > maxLife) {
                Debug.Log("Particle exceeded max life, removing.");
                alive = false;
            }
            
            //If all particle systems have died, destroy particle
            if (!alive && timer > minLife) {
                if (pooled != null) {
                    pooled.Decommission();
                }
                else {
                    Destroy(gameObject);
                }
            }
        }
    }

    public void Recommission() {
        timer = 0;
        started = false;
        foreach (ParticleSystem ps in particleSystems)
        {
            ps.Clear();
            ps.Play();
        }
    }
}
