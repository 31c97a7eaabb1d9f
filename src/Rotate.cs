/*
 * Spins an object about an axis at one full turn per period seconds, and packs its settings into
 * RotateData for saving and loading. Start normalises the settings and can randomise the axis and
 * starting orientation; Update then turns the rotated transform, else the Rigidbody, else this
 * transform.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    public Vector3 axis = Vector3.up;
    public float period = 120f;
    public Transform rotated;
    public bool randomAxis;
    public bool startRandom;

    private Rigidbody _rigid;

    /// <summary>
    /// The getter returns a fresh RotateData; the setter needs a RotateData, as any other type
    /// makes the cast throw.
    /// </summary>
    public object Data
    {
        get
        {
            return new RotateData()
            {
                period = this.period,
                x = this.axis.x,
                y = this.axis.y,
                z = this.axis.z,
                randomAxis = this.randomAxis,
                startRandom = this.startRandom
            };
        }
        set
        {
            RotateData data = (RotateData)value;
            this.period = data.period;
            this.axis = new Vector3(data.x, data.y, data.z);
            this.randomAxis = data.randomAxis;
            this.startRandom = data.startRandom;
        }
    }

    void Start ()
    {
		// The lower bound keeps 360 / period in Update from dividing by zero.
		if (period < 0.01f)
        {
            period = 0.01f;
        }
	    if (randomAxis)
        {
            axis = UnityEngine.Random.onUnitSphere;
        }

        // A zero axis falls back to up, since normalising a zero vector gives zero and no
        // rotation.
        if (axis.magnitude == 0)
        {
            axis = Vector3.up;
        }

        if (axis.magnitude != 1)
        {
            axis = axis.normalized;
        }

        if (startRandom)
        {
            if (rotated != null)
            {
                rotated.localRotation = UnityEngine.Random.rotation;
            }
            else
            {
                this.transform.localRotation = UnityEngine.Random.rotation;
            }
        }

        _rigid = GetComponent<Rigidbody>();

        EngineSystem eng = GetComponent<EngineSystem>();
        if (eng != null)
        {
            eng.enabled = false;
        }
    }
	
	void Update ()
    {
        // Degrees this frame: period 120 gives 3° per second, about 0.05° at 60 frames per second.
        float delta = Time.deltaTime * (360/period);

        if (rotated != null)
        {
            rotated.Rotate(axis.x * delta, axis.y * delta, axis.z * delta);
        }
	    else if (_rigid != null)
        {
            Vector3 euler = _rigid.rotation.eulerAngles;
            euler.x += axis.x * delta;
            euler.y += axis.y * delta;
            euler.z += axis.z * delta;
            _rigid.rotation = Quaternion.Euler(euler);
        }
        else
        {
            this.transform.Rotate(axis.x * delta, axis.y * delta, axis.z * delta);
        }
    }
}

[System.Serializable]
public class RotateData
{
    public float period;
    public float x;
    public float y;
    public float z;
    public bool startRandom;
    public bool randomAxis;
}
