/*
 * Breaks a group of modules off a ship and later scatters them. BreakModules moves the modules
 * under this object's rigidbody and removes them from the ship; it gives the body their summed
 * mass and the ship's velocity, pushes it away from the hit point and rebuilds the ship. Once the
 * timer passes shatterDelay, Update hands each module child to a pooled shatter piece, then plays
 * a sound and destroys this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModuleDestruction : MonoBehaviour
{
    public GameObject breakPrefab;

    public GameObject shatterPrefab;

    private Rigidbody _rigid;

    public float shatterDelay = 1;
    private float timer;

    private Rigidbody Rigidbody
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

    private void Update()
    {
        // The timer counts from this object's first frame, not from the BreakModules call.
        timer += Time.deltaTime;

        if (timer > shatterDelay)
        {
            // Runs from the last child down, since each module leaves this transform for its shatter.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                var child = transform.GetChild(i);
                var module = child.GetComponent<ShipModule>();

                if (module != null)
                {
                    var shatter = PrefabManager.GetInstance(shatterPrefab.name).GetComponent<ModuleShatter>();
                    shatter.Module = module;
                    // Each piece dies between 0.25 and 2.25 seconds later, staggering the breakup.
                    shatter.deathDelay = 0.25f + Random.Range(0f, 2f);
                    shatter.origin = Rigidbody;
                    shatter.transform.parent = null;

                    var rigid = shatter.GetComponent<Rigidbody>();
                  

                    rigid.mass = module.mass;

                    // Pieces keep the group's velocity before their own outward impulse.
                    rigid.velocity = Rigidbody.velocity;

                    rigid.AddExplosionForce(1.3f, Rigidbody.position, 0f, 0f, ForceMode.Impulse);
                }
            }

            SoundManager.PlaySound(SoundManager.GameSound.MODULE_SHATTER, transform.position, 1f);

            Destroy(gameObject);
        }  
    }

    public void BreakModules(Vector3 origin, Ship ship, ICollection<ShipModule> modules)
    {
        transform.position = ship.Position;

        Rigidbody.velocity = ship.Rigid.velocity;

        if (breakPrefab != null)
        {
            var particles = PrefabManager.GetInstance(breakPrefab);
            particles.transform.position = origin;
        }

        float mass = 0;

        SoundManager.PlaySound(SoundManager.GameSound.MODULE_BREAK, transform.position, 0.85f);

        foreach (ShipModule module in modules)
        {
            module.transform.parent = transform;
            module.Collider.enabled = true;
            ship.RemoveModule(module);
            module.enabled = false;
            module.transform.parent = transform;
            mass += module.mass;
        }

        // Mass is the sum of the removed modules' masses, and the centre of mass is recomputed for
        // the new set of child colliders.
        Rigidbody.mass = mass;
        Rigidbody.ResetCenterOfMass();

        Rigidbody.AddExplosionForce(15f, origin, 0f, 0f, ForceMode.Impulse);

        // Runs after every module is removed, so the ship rebuilds once.
        ship.RefreshBuild();

    }
}
