// Stand-in for the engine's physics, plain: rigidbodies integrate forces in the fixed step; sphere
// and box colliders with layers and triggers; overlap, ray and sphere-cast queries; contact messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The members take the values 0 to 3 here, unlike Unity, where Force is 0, Impulse 1,
    /// VelocityChange 2 and Acceleration 5, so any cast between this enum and int gives other
    /// numbers.
    /// </summary>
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
        float _mass = 1f;
        // As in the engine, a mass of zero or less is kept just above zero.
        public float mass { get { return _mass; } set { _mass = Mathf.Max(value, 1e-7f); } }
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

        /// <summary>
        /// The centre of mass starts at zero and changes only when it is set or reset, unlike
        /// Unity, which works it out from the attached colliders for as long as no script sets it.
        /// </summary>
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
            // The upwardsModifier argument is ignored, so the push runs straight from the
            // explosion point to the centre of mass, unlike Unity, which treats the explosion as
            // coming from a point lowered by upwardsModifier so that bodies are lifted.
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
        internal Vector3 HalfExtents
        {
            get
            {
                var h = Vector3.Scale(size * 0.5f, transform.lossyScale);
                return new Vector3(Mathf.Abs(h.x), Mathf.Abs(h.y), Mathf.Abs(h.z));
            }
        }
        public override Bounds bounds { get { return new Bounds(WorldCenter, Physics.ShapeOf(this).ext * 2); } }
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
        /// <summary>
        /// This throws on a default hit with no collider and gives the collider's own transform
        /// even when a rigidbody sits on a parent, unlike Unity, which gives the rigidbody's
        /// transform if there is one, else the collider's, else null.
        /// </summary>
        public Transform transform { get { return collider.transform; } }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static readonly List<Collider> colliders = new List<Collider>();
        // Collider pairs touching at the end of the last step; only a new pair sends Enter messages.
        static readonly HashSet<(Collider, Collider)> pairs = new HashSet<(Collider, Collider)>();
        // Shapes this close count as touching, so bodies pushed apart to rest stay one contact.
        const float Slop = 0.01f;

        internal static void Register(Collider c) { colliders.Add(c); }
        internal static void Unregister(Collider c) { colliders.Remove(c); }
        internal static void Reset() { colliders.Clear(); pairs.Clear(); }

        static bool IsLive(Collider c) { return c.enabled && !c.destroyed && c.gameObject.activeInHierarchy; }

        static IEnumerable<Collider> Live(int layerMask)
        {
            foreach (var c in colliders.ToArray())
                if (IsLive(c) && (layerMask & (1 << c.gameObject.layer)) != 0)
                    yield return c;
        }

        // A collider in world space: a sphere (c, r) or an oriented box (c, unit axes, half extents h);
        // ext is the half size of its world bounds.
        internal struct Shape
        {
            public Collider col;
            public Rigidbody body;
            public bool sphere;
            public Vector3 c, h, ax, ay, az, ext;
            public float r;
        }

        internal static Shape ShapeOf(Collider col)
        {
            var s = new Shape { col = col, c = col.WorldCenter };
            if (col is SphereCollider sc)
            {
                s.sphere = true;
                s.r = sc.WorldRadius;
                s.ext = new Vector3(s.r, s.r, s.r);
                return s;
            }
            var rot = col.transform.rotation;
            s.h = ((BoxCollider)col).HalfExtents;
            s.ax = rot * Vector3.right; s.ay = rot * Vector3.up; s.az = rot * Vector3.forward;
            s.ext = new Vector3(Extent(s, Vector3.right), Extent(s, Vector3.up), Extent(s, Vector3.forward));
            return s;
        }

        // Half the length of the box's projection on the unit axis l.
        static float Extent(Shape b, Vector3 l)
        {
            return Mathf.Abs(Vector3.Dot(b.ax, l)) * b.h.x + Mathf.Abs(Vector3.Dot(b.ay, l)) * b.h.y + Mathf.Abs(Vector3.Dot(b.az, l)) * b.h.z;
        }

        static Vector3 ToLocal(Shape b, Vector3 p)
        {
            var d = p - b.c;
            return new Vector3(Vector3.Dot(d, b.ax), Vector3.Dot(d, b.ay), Vector3.Dot(d, b.az));
        }

        static Vector3 ToWorld(Shape b, Vector3 l) { return b.c + b.ax * l.x + b.ay * l.y + b.az * l.z; }

        // The point of the collider nearest to p (p itself when inside).
        internal static Vector3 ClosestPoint(Collider c, Vector3 p) { return ClosestPoint(ShapeOf(c), p); }

        static Vector3 ClosestPoint(Shape s, Vector3 p)
        {
            if (s.sphere)
            {
                var d = p - s.c;
                return d.sqrMagnitude <= s.r * s.r ? p : s.c + d.normalized * s.r;
            }
            var l = ToLocal(s, p);
            return ToWorld(s, new Vector3(Mathf.Clamp(l.x, -s.h.x, s.h.x), Mathf.Clamp(l.y, -s.h.y, s.h.y), Mathf.Clamp(l.z, -s.h.z, s.h.z)));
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

        // Distance along the ray to the collider grown by `grow` (a sphere cast's radius), or -1. A ray
        // starting inside misses; a sphere cast starting in contact hits at distance 0.
        static float Cast(Shape s, Ray ray, float grow, out Vector3 normal)
        {
            normal = -ray.direction;
            if (s.sphere)
            {
                float r = s.r + grow;
                var oc = ray.origin - s.c;
                float b = Vector3.Dot(oc, ray.direction);
                float q = oc.sqrMagnitude - r * r;
                if (q < 0) return grow > 0 ? 0 : -1;
                float disc = b * b - q;
                if (b > 0 || disc < 0) return -1;
                float t = -b - Mathf.Sqrt(disc);
                normal = (ray.GetPoint(t) - s.c).normalized;
                return t;
            }
            var o = ToLocal(s, ray.origin);
            var d = new Vector3(Vector3.Dot(ray.direction, s.ax), Vector3.Dot(ray.direction, s.ay), Vector3.Dot(ray.direction, s.az));
            var h = s.h + new Vector3(grow, grow, grow);
            if (Mathf.Abs(o.x) < h.x && Mathf.Abs(o.y) < h.y && Mathf.Abs(o.z) < h.z) return grow > 0 ? 0 : -1;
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
                if (t1 >= tMin) { tMin = t1; axisHit = i; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return -1;
            }
            if (axisHit == 0) normal = s.ax * -Mathf.Sign(d.x);
            else if (axisHit == 1) normal = s.ay * -Mathf.Sign(d.y);
            else if (axisHit == 2) normal = s.az * -Mathf.Sign(d.z);
            return tMin;
        }

        static RaycastHit[] CastAll(Ray ray, float grow, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Live(layerMask))
            {
                var s = ShapeOf(c);
                float t = Cast(s, ray, grow, out var normal);
                if (t < 0 || t > maxDistance) continue;
                // A sphere cast reports the point touched on the collider, zero when it starts in contact.
                var point = grow <= 0 ? ray.GetPoint(t) : t > 0 ? ClosestPoint(s, ray.GetPoint(t)) : Vector3.zero;
                hits.Add(new RaycastHit { collider = c, distance = t, point = point, normal = normal });
            }
            return hits.ToArray();
        }

        static int Fill(RaycastHit[] found, RaycastHit[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        /// <summary>
        /// The default mask of -1 includes every layer, Ignore Raycast too, unlike Unity, whose ray
        /// and sphere casts default to a mask that leaves out the Ignore Raycast layer.
        /// </summary>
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
            Contacts();
        }

        // Finds touching pairs of colliders of different bodies, pushes dynamic bodies apart without
        // bounce, then sends Enter messages for the pairs that were not touching the step before.
        static void Contacts()
        {
            var shapes = new List<Shape>();
            foreach (var c in colliders.ToArray())
            {
                if (!IsLive(c)) continue;
                var s = ShapeOf(c);
                s.body = c.attachedRigidbody;
                shapes.Add(s);
            }
            var sh = shapes.ToArray();
            var now = new HashSet<(Collider, Collider)>();
            var sends = new List<(Collider self, Rigidbody body, string name, object arg)>();
            for (int i = 0; i < sh.Length; i++)
                for (int k = i + 1; k < sh.Length; k++)
                {
                    if (sh[i].body == sh[k].body) continue;
                    var d = sh[k].c - sh[i].c;
                    var e = sh[i].ext + sh[k].ext;
                    if (Mathf.Abs(d.x) > e.x + Slop || Mathf.Abs(d.y) > e.y + Slop || Mathf.Abs(d.z) > e.z + Slop) continue;
                    if (!Touch(sh[i], sh[k], out var n, out float depth, out var point)) continue;
                    Collider a = sh[i].col, b = sh[k].col;
                    Rigidbody ra = sh[i].body, rb = sh[k].body;
                    bool trigger = a.isTrigger || b.isTrigger;
                    // A trigger pair passes here even when neither collider has a rigidbody, so
                    // two static colliders still get OnTriggerEnter, unlike Unity, which sends
                    // trigger messages only when at least one of the two has a rigidbody.
                    if (!trigger && !Dynamic(ra) && !Dynamic(rb)) continue;
                    now.Add((a, b));
                    // Only Enter messages are ever queued: a pair that stays in contact or comes
                    // apart sends nothing, unlike Unity, which also sends OnCollisionStay,
                    // OnCollisionExit, OnTriggerStay and OnTriggerExit.
                    bool isNew = !pairs.Contains((a, b)) && !pairs.Contains((b, a));
                    if (trigger)
                    {
                        if (isNew) { sends.Add((a, ra, "OnTriggerEnter", b)); sends.Add((b, rb, "OnTriggerEnter", a)); }
                        continue;
                    }
                    Vector3 va = Velocity(ra), vb = Velocity(rb);
                    float j = Resolve(sh, i, k, n, depth);
                    if (!isNew) continue;
                    sends.Add((a, ra, "OnCollisionEnter", new Collision
                    {
                        collider = b, rigidbody = rb, impulse = -n * j, relativeVelocity = vb - va,
                        contacts = new[] { new ContactPoint { point = point, normal = -n, thisCollider = a, otherCollider = b } },
                    }));
                    sends.Add((b, rb, "OnCollisionEnter", new Collision
                    {
                        collider = a, rigidbody = ra, impulse = n * j, relativeVelocity = va - vb,
                        contacts = new[] { new ContactPoint { point = point, normal = n, thisCollider = b, otherCollider = a } },
                    }));
                }
            pairs.Clear();
            pairs.UnionWith(now);
            foreach (var m in sends)
            {
                if (m.self.destroyed || !m.self.gameObject.activeInHierarchy) continue;
                var go = m.self.gameObject;
                go.SendMessage(m.name, m.arg);
                if (m.body != null && m.body.gameObject != go && m.body.gameObject.activeInHierarchy) m.body.gameObject.SendMessage(m.name, m.arg);
            }
        }

        static bool Dynamic(Rigidbody body) { return body != null && !body.isKinematic; }
        static float InverseMass(Rigidbody body) { return Dynamic(body) ? 1f / Mathf.Max(body.mass, 1e-7f) : 0f; }
        static Vector3 Velocity(Rigidbody body) { return body != null ? body.velocity : Vector3.zero; }

        // Stops the approach along n (from shape i to shape k) with one impulse and moves the bodies
        // apart by the depth, both split by inverse mass; returns the impulse's magnitude.
        static float Resolve(Shape[] sh, int i, int k, Vector3 n, float depth)
        {
            Rigidbody ra = sh[i].body, rb = sh[k].body;
            float ia = InverseMass(ra), ib = InverseMass(rb), sum = ia + ib;
            float vn = Vector3.Dot(Velocity(rb) - Velocity(ra), n);
            // Only the velocity along the normal changes, so sliding bodies keep their tangential
            // speed, unlike Unity, whose default physic material has friction that slows them.
            float j = vn < 0 ? -vn / sum : 0f, push = Mathf.Max(depth, 0f);
            if (ia > 0) { ra.velocity -= Free(ra, n * (j * ia)); Move(sh, ra, Free(ra, -n * (push * ia / sum))); }
            if (ib > 0) { rb.velocity += Free(rb, n * (j * ib)); Move(sh, rb, Free(rb, n * (push * ib / sum))); }
            return j;
        }

        // The vector without the components the body's position constraints freeze.
        static Vector3 Free(Rigidbody body, Vector3 v)
        {
            var c = body.constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            return v;
        }

        static void Move(Shape[] sh, Rigidbody body, Vector3 delta)
        {
            if (delta.sqrMagnitude <= 0) return;
            body.transform.position += delta;
            for (int i = 0; i < sh.Length; i++)
                if ((object)sh[i].body == body) sh[i].c += delta;
        }

        // Whether the shapes touch (within Slop); n is the unit normal from a to b, depth the overlap
        // along it (negative when only within Slop) and point a point of the contact.
        static bool Touch(Shape a, Shape b, out Vector3 n, out float depth, out Vector3 point)
        {
            if (a.sphere && b.sphere)
            {
                var d = b.c - a.c;
                float dist = d.magnitude;
                depth = a.r + b.r - dist;
                n = dist > 1e-6f ? d / dist : Vector3.up;
                point = a.c + n * (a.r - depth * 0.5f);
                return depth >= -Slop;
            }
            if (a.sphere)
            {
                bool hit = BoxSphere(b, a, out n, out depth, out point);
                n = -n;
                return hit;
            }
            if (b.sphere) return BoxSphere(a, b, out n, out depth, out point);
            return BoxBox(a, b, out n, out depth, out point);
        }

        // n points from the box to the sphere.
        static bool BoxSphere(Shape box, Shape s, out Vector3 n, out float depth, out Vector3 point)
        {
            var l = ToLocal(box, s.c);
            var h = box.h;
            var q = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            var off = l - q;
            if (off.sqrMagnitude > 1e-12f)
            {
                float dist = off.magnitude;
                depth = s.r - dist;
                off /= dist;
                n = box.ax * off.x + box.ay * off.y + box.az * off.z;
                point = ToWorld(box, q);
                return depth >= -Slop;
            }
            // The centre is inside: leave through the nearest face.
            float px = h.x - Mathf.Abs(l.x), py = h.y - Mathf.Abs(l.y), pz = h.z - Mathf.Abs(l.z);
            float sx = l.x < 0 ? -1 : 1, sy = l.y < 0 ? -1 : 1, sz = l.z < 0 ? -1 : 1;
            if (px <= py && px <= pz) { n = box.ax * sx; depth = s.r + px; q.x = h.x * sx; }
            else if (py <= pz) { n = box.ay * sy; depth = s.r + py; q.y = h.y * sy; }
            else { n = box.az * sz; depth = s.r + pz; q.z = h.z * sz; }
            point = ToWorld(box, q);
            return true;
        }

        // Separating axis test over the 15 axes of two oriented boxes; the axis of least overlap is
        // the normal (face axes preferred on near ties).
        static bool BoxBox(Shape a, Shape b, out Vector3 n, out float depth, out Vector3 point)
        {
            var t = b.c - a.c;
            var axes = new Vector3[15];
            axes[0] = a.ax; axes[1] = a.ay; axes[2] = a.az; axes[3] = b.ax; axes[4] = b.ay; axes[5] = b.az;
            var ea = new[] { a.ax, a.ay, a.az };
            var eb = new[] { b.ax, b.ay, b.az };
            for (int i = 0; i < 3; i++)
                for (int k = 0; k < 3; k++) axes[6 + i * 3 + k] = Vector3.Cross(ea[i], eb[k]);
            n = Vector3.up; depth = float.MaxValue; point = a.c;
            for (int i = 0; i < 15; i++)
            {
                var l = axes[i];
                float len = l.magnitude;
                if (len < 1e-4f) continue;
                l /= len;
                float dist = Vector3.Dot(t, l);
                float overlap = Extent(a, l) + Extent(b, l) - Mathf.Abs(dist);
                if (overlap < -Slop) return false;
                if (overlap < depth - (i >= 6 ? 1e-3f : 0f)) { depth = overlap; n = dist < 0 ? -l : l; }
            }
            // The contact point: the average of the corners of each box inside the other, else the
            // middle of the points of each box nearest the other's centre.
            var sum = Vector3.zero;
            int count = 0;
            foreach (var pair in new[] { (a, b), (b, a) })
                for (int c = 0; c < 8; c++)
                {
                    var box = pair.Item1;
                    var p = box.c + box.ax * ((c & 1) != 0 ? box.h.x : -box.h.x) + box.ay * ((c & 2) != 0 ? box.h.y : -box.h.y) + box.az * ((c & 4) != 0 ? box.h.z : -box.h.z);
                    var l = ToLocal(pair.Item2, p);
                    var h = pair.Item2.h;
                    if (Mathf.Abs(l.x) <= h.x + Slop && Mathf.Abs(l.y) <= h.y + Slop && Mathf.Abs(l.z) <= h.z + Slop) { sum += p; count++; }
                }
            point = count > 0 ? sum / count : (ClosestPoint(a, b.c) + ClosestPoint(b, a.c)) * 0.5f;
            return true;
        }
    }
}
