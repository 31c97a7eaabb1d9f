// Stand-in for the engine's physics, plain: rigidbodies integrate forces in the fixed step; sphere
// and box colliders with layers and triggers; overlap, ray and sphere-cast queries; contact messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126,
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        Vector3 _centerOfMass;
        [NonSerialized] Vector3 force;
        [NonSerialized] Vector3 torque;

        public Vector3 centerOfMass { get { return _centerOfMass; } set { _centerOfMass = value; } }
        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(_centerOfMass); } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void ResetCenterOfMass()
        {
            var cols = GetComponentsInChildren<Collider>().Where(c => c.attachedRigidbody == this).ToArray();
            if (cols.Length == 0) { _centerOfMass = Vector3.zero; return; }
            var sum = Vector3.zero;
            foreach (var c in cols) sum += transform.InverseTransformPoint(c.WorldCenter);
            _centerOfMass = sum / cols.Length;
        }

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: force += f * mass; break;
                case ForceMode.Impulse: velocity += f / mass; break;
                case ForceMode.VelocityChange: velocity += f; break;
            }
        }

        // Torque acts on a unit inertia: angular acceleration equals torque over mass.
        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: torque += t; break;
                case ForceMode.Acceleration: torque += t * mass; break;
                case ForceMode.Impulse: angularVelocity += t / mass; break;
                case ForceMode.VelocityChange: angularVelocity += t; break;
            }
        }

        // Pushes away from the point; a radius of zero or less reaches any distance at full force.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var dir = worldCenterOfMass - explosionPosition;
            float dist = dir.magnitude;
            if (explosionRadius > 0 && dist > explosionRadius) return;
            float scale = explosionRadius > 0 ? 1f - dist / explosionRadius : 1f;
            var n = dist > 0 ? dir / dist : Vector3.up;
            AddForce(n * explosionForce * scale, mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
        }

        internal void Integrate(float dt)
        {
            if (isKinematic) { force = torque = Vector3.zero; return; }
            if (useGravity) force += Physics.gravity * mass;
            velocity += force / mass * dt;
            angularVelocity += torque / mass * dt;
            force = torque = Vector3.zero;
            velocity *= 1f / (1f + drag * dt);
            angularVelocity *= 1f / (1f + angularDrag * dt);
            var c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) angularVelocity.z = 0;
            transform.position += velocity * dt;
            float speed = angularVelocity.magnitude;
            if (speed > 0) transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity / speed) * transform.rotation;
        }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        bool _enabled = true;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        internal abstract Vector3 WorldCenter { get; }
        public abstract Bounds bounds { get; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
        internal float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(r, r, r) * 2); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
        internal Vector3 HalfExtents { get { return Vector3.Scale(size * 0.5f, transform.lossyScale); } }
        public override Bounds bounds
        {
            get
            {
                var h = HalfExtents;
                var rot = transform.rotation;
                var e = Vector3.zero;
                foreach (var axis in new[] { rot * new Vector3(h.x, 0, 0), rot * new Vector3(0, h.y, 0), rot * new Vector3(0, 0, h.z) })
                    e += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z));
                return new Bounds(WorldCenter, e * 2);
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider thisCollider;
        public Collider otherCollider;
    }

    public class Collision
    {
        public Collider collider;
        public Rigidbody rigidbody;
        public Vector3 impulse;
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts;
        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Transform transform { get { return collider.transform; } }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static readonly List<Collider> colliders = new List<Collider>();

        internal static void Register(Collider c) { colliders.Add(c); }
        internal static void Unregister(Collider c) { colliders.Remove(c); }
        internal static void Reset() { colliders.Clear(); }

        static IEnumerable<Collider> Live(int layerMask)
        {
            foreach (var c in colliders.ToArray())
                if (c.enabled && !c.destroyed && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0)
                    yield return c;
        }

        // The point of the collider nearest to p (p itself when inside).
        internal static Vector3 ClosestPoint(Collider c, Vector3 p)
        {
            if (c is SphereCollider s)
            {
                var d = p - s.WorldCenter;
                float r = s.WorldRadius;
                return d.sqrMagnitude <= r * r ? p : s.WorldCenter + d.normalized * r;
            }
            var b = (BoxCollider)c;
            var rot = b.transform.rotation;
            var local = Quaternion.Inverse(rot) * (p - b.WorldCenter);
            var h = b.HalfExtents;
            local = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            return b.WorldCenter + rot * local;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return Live(layerMask).Where(c => (ClosestPoint(c, position) - position).sqrMagnitude <= radius * radius).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1)
        {
            var found = OverlapSphere(position, radius, layerMask);
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        // Distance along the ray to the collider grown by `grow` (a sphere cast's radius), or -1.
        static float Cast(Collider c, Ray ray, float grow, out Vector3 normal)
        {
            normal = -ray.direction;
            if (c is SphereCollider s)
            {
                float r = s.WorldRadius + grow;
                var oc = ray.origin - s.WorldCenter;
                float b = Vector3.Dot(oc, ray.direction);
                float q = oc.sqrMagnitude - r * r;
                if (q <= 0) return 0;
                float disc = b * b - q;
                if (b > 0 || disc < 0) return -1;
                float t = -b - Mathf.Sqrt(disc);
                normal = (ray.GetPoint(t) - s.WorldCenter).normalized;
                return t;
            }
            var box = (BoxCollider)c;
            var rot = box.transform.rotation;
            var inv = Quaternion.Inverse(rot);
            var o = inv * (ray.origin - box.WorldCenter);
            var d = inv * ray.direction;
            var h = box.HalfExtents + new Vector3(grow, grow, grow);
            float tMin = 0, tMax = float.MaxValue;
            int axisHit = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float hi = i == 0 ? h.x : i == 1 ? h.y : h.z;
                if (Mathf.Abs(di) < 1e-8f) { if (oi < -hi || oi > hi) return -1; continue; }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tMin) { tMin = t1; axisHit = i; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return -1;
            }
            if (axisHit >= 0)
            {
                var n = Vector3.zero;
                float di = axisHit == 0 ? d.x : axisHit == 1 ? d.y : d.z;
                if (axisHit == 0) n.x = -Mathf.Sign(di); else if (axisHit == 1) n.y = -Mathf.Sign(di); else n.z = -Mathf.Sign(di);
                normal = rot * n;
            }
            return tMin;
        }

        static RaycastHit[] CastAll(Ray ray, float grow, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Live(layerMask))
            {
                float t = Cast(c, ray, grow, out var normal);
                if (t < 0 || t > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, distance = t, point = ray.GetPoint(t), normal = normal });
            }
            return hits.ToArray();
        }

        static int Fill(RaycastHit[] found, RaycastHit[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            var hits = CastAll(ray, 0, maxDistance, layerMask);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return CastAll(ray, 0, maxDistance, layerMask);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return Fill(CastAll(new Ray(origin, direction), 0, maxDistance, layerMask), results);
        }

        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return Fill(CastAll(ray, radius, maxDistance, layerMask), results);
        }

        internal static void Simulate(float dt)
        {
            foreach (var go in Engine.gameObjects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                var body = go.GetComponent<Rigidbody>();
                if (body != null) body.Integrate(dt);
            }
        }
    }
}
