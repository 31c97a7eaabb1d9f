/*
 * Draws a line each frame from this object's position to that position plus vector, in world
 * space.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class VectorVisualizer : MonoBehaviour
{
    public LineRenderer line;

    public Vector3 vector;

    void Start()
    {
        line = GetComponent<LineRenderer>();
    }

    void Update()
    {
        line.SetPosition(0, this.transform.position);
        line.SetPosition(1, this.transform.position + this.vector);
    }
}
