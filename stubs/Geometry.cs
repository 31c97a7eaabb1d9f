// Stand-in for the engine's Ray, Plane, Bounds, Rect, AnimationCurve, Keyframe and LayerMask: only the members called.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }

        public Vector3 origin { get; set; }
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }

        public Vector3 GetPoint(float distance) { return origin + _direction * distance; }
    }

    // Points p on the plane satisfy Dot(normal, p) + distance = 0.
    public struct Plane
    {
        Vector3 _normal;

        public Plane(Vector3 inNormal, Vector3 inPoint) { _normal = inNormal.normalized; distance = -Vector3.Dot(_normal, inPoint); }
        public Plane(Vector3 inNormal, float d) { _normal = inNormal.normalized; distance = d; }
        public Plane(Vector3 a, Vector3 b, Vector3 c) : this(Vector3.Cross(b - a, c - a), a) { }

        public Vector3 normal { get { return _normal; } set { _normal = value; } }
        public float distance { get; set; }

        public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(_normal, point) + distance; }

        // Enter is the distance along the ray to the plane; false when parallel or behind the origin.
        public bool Raycast(Ray ray, out float enter) {
            float vdot = Vector3.Dot(ray.direction, _normal);
            float ndot = -Vector3.Dot(ray.origin, _normal) - distance;
            if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }

    [Serializable]
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

    }

    [Serializable]
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// A plain field here, so writing keys[i] changes the curve at once, while the engine's
        /// keys property returns a copy that must be assigned back.
        /// </summary>
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys) {
            this.keys = (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (p, q) => p.time.CompareTo(q.time));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, tangent, tangent),
                new Keyframe(timeEnd, valueEnd, tangent, tangent));
        }

        // Cubic Hermite between neighbouring keys, held flat outside them; an infinite tangent steps.
        public float Evaluate(float time) {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            int last = keys.Length - 1;
            if (time >= keys[last].time) return keys[last].value;
            int i = 0;
            while (time > keys[i + 1].time) i++;
            Keyframe k0 = keys[i], k1 = keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * dt * k0.outTangent
                + (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }
    }

    [Serializable]
    public struct LayerMask
    {
        public int value;

        // Layer names are project settings; the host program names the layers it uses.
        static readonly string[] names = NewNames();

        static string[] NewNames() {
            var n = new string[32];
            // Only layer 0 has a name until the host sets more, while the engine also names its
            // built-in layers, such as Ignore Raycast, Water and UI.
            n[0] = "Default";
            return n;
        }

        public static void SetLayerName(int layer, string name) { names[layer] = name; }

        public static int NameToLayer(string layerName) {
            for (int i = 0; i < names.Length; i++) {
                if (names[i] != null && names[i] == layerName) return i;
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (var name in layerNames) {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int mask) { return new LayerMask { value = mask }; }
    }
}
