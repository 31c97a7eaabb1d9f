/*
 * A shatter piece carries one module: setting Module moves the piece to the module and reparents
 * the module under it. Once breakDelay passes, Update gives one impulse away from the origin body.
 * Once deathDelay passes, it triggers the module's Dropper, spawns the death effect, adds a
 * SmoothRemove whose completion calls Die and plays a sound, all a single time. Die returns the
 * piece to its pool or destroys it, and Recommission resets it for reuse.
 */
using UnityEngine;

/// <summary>
/// Leaf component that breaks apart and dies after some time. (Paired with `ShipModule.`)
/// </summary>
public class ModuleShatter : MonoBehaviour, IPoolableComponent
{
    public GameObject deathPrefab;

    public Rigidbody origin;

    public float breakDelay;

    public float deathDelay = 1;

    private Rigidbody _rigid;
    private ShipModule _module;
    private PooledObject _pooled;

    private float timer;

    private bool broken;
    private bool destroyed;

    #region properties

    public Rigidbody Rigidbody
    {
        get
        {
            if (_rigid == null)
            {
                _rigid = GetComponent<Rigidbody>();
            }

            return _rigid;
        }
    }

    public ShipModule Module
    {
        set
        {
            _module = value;
            transform.position = _module.transform.position;

            _module.transform.parent = transform;
        }
    }

    private PooledObject Pooled
    {
        get
        {
            if (_pooled == null)
            {
                _pooled = GetComponent<PooledObject>();
            }

            return _pooled;
        }
    }

    #endregion properties

    void Update()
    {
        if (destroyed)
            return;

        timer += Time.deltaTime;

        // Both delays count from the same timer; if deathDelay is shorter, death runs first and
        // the destroyed flag then stops the break impulse.
        if (timer > breakDelay && !broken)
        {
            if (origin != null)
            {
                Rigidbody.AddExplosionForce(6f, origin.transform.position, 0f, 0f, ForceMode.Impulse);
            }

            broken = true;
        }

        if (timer > deathDelay && !destroyed)
        {
            //Do okay death explosion
            var dropper = _module.GetComponent<Dropper>();
            if (dropper != null)
            {
                dropper.Drop();
            }

            var explosion = PrefabManager.GetInstance(deathPrefab.name);
            explosion.transform.position = transform.position;

            var removal = gameObject.AddComponent<SmoothRemove>();
            removal.OnRemoveComplete = Die;
            removal.minLife = 0.2f;

            SoundManager.PlaySound(SoundManager.GameSound.MODULE_DEATH, transform.position, 0.5f);

            destroyed = true;
        }
    }

    public void Recommission()
    {
        destroyed = false;
        broken = false;
        timer = 0;
        if (_module != null)
        {
            // The module from the previous use is destroyed so a reused piece starts empty.
            Destroy(_module.gameObject);
            _module = null;
        }
    }

    private void Die()
    {
        if (Pooled != null)
        {
            Pooled.Decommission();
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
