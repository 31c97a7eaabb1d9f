/*
 * Moves an object around another persistent object in a circle on the XZ plane, in play mode and
 * in the editor. The target is stored by persistent id and resolved in Start, so LoadFromData has
 * to run before Start for a loaded target to be found. Update advances the angle, and
 * PositionOrbitter turns that angle into a point at the given distance from the target. The angle,
 * distance, period and target id round-trip through OrbitData.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class Orbit : MonoBehaviour, IPersistentComponent
{

    public PersistentObject orbitted;
    public float distance;
    public float angle;
    /// <summary>
    /// Seconds per full revolution. Zero or less stops the angle from advancing.
    /// </summary>
    public float period;

    // Shouldn't need to expose this, but useful for validating the orbit
    public string orbittedId;

    Rigidbody _rigid;
    Vector3 orbitPosition;

    private void Awake()
    {
        _rigid = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        if(!string.IsNullOrEmpty(orbittedId))
        {
            PersistentObject po = GameWorld.GetPersistent(orbittedId);
            if(po != null)
            {
                orbitted = po;
            }
            else
            {
                Debug.LogWarning(this + " orbitted object not found: " + orbittedId);
            }
        }

        // Seeds the target point before the first placement, so it has a value even when no target
        // resolves.
        orbitPosition = transform.position;
        PositionOrbitter();
    }

    private void Update()
    {
        if(this == null || gameObject == null)
        {
            return;
        }

        if (orbitted != null)
        {
            if(period > 0 && Application.isPlaying)
                angle += (1 / period) * Time.deltaTime * 2 * Mathf.PI;
            angle = angle % (Mathf.PI * 2);
            PositionOrbitter();
        }
    }

    public object GetSaveData()
    {
        OrbitData od = new OrbitData();
        if(orbitted != null)
        {
            od.orbittedId = orbitted.persistentId;
        }

        od.distance = distance;
        od.angle = angle;
        od.period = period;

        return od;
    }

    public void LoadFromData(object data)
    {
        OrbitData od = (OrbitData)data;

        orbittedId = od.orbittedId;
        distance = od.distance;
        angle = od.angle;
        period = od.period;
    }

    void PositionOrbitter()
    {
        if (orbitted == null)
            return;

        // Uses the negated angle and keeps the object's own height, so only x and z follow the
        // circle.
        this.orbitPosition = new Vector3(
            orbitted.transform.position.x + Mathf.Cos(-angle) * distance,
            transform.position.y,
            orbitted.transform.position.z + Mathf.Sin(-angle) * distance
        );

        if (_rigid != null && Application.isPlaying)
        {
            Vector3 dest = orbitPosition - _rigid.position;
            // With a rigidbody in play mode, the object is pushed toward the target point by an
            // acceleration capped at magnitude 100 rather than placed on it, so it can trail the
            // circle.
            Vector3 force = Vector3.ClampMagnitude(dest, 100f);
            _rigid.AddForce(force, ForceMode.Acceleration);
        }
        else
        {
            transform.position = orbitPosition;
        }
    }
}

[Serializable]
public class OrbitData
{
    public string orbittedId;
    public float distance;
    public float angle;
    public float period;
}
