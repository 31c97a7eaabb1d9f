// Stand-in for the engine's rendering side: cameras and their projection, lights, renderers with
// placeholder materials, particle systems and the canvas. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// Without a target texture every camera here is 1280 by 720 pixels, unlike Unity, which
        /// uses the current screen size.
        /// </summary>
        public const int ScreenWidth = 1280, ScreenHeight = 720;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public RenderTexture targetTexture;
        public bool orthographic;
        public float orthographicSize = 5f;

        public static Camera main
        {
            get { return allCameras.FirstOrDefault(c => c.tag == "MainCamera"); }
        }

        public static Camera[] allCameras
        {
            get { return ((Camera[])FindObjectsOfType(typeof(Camera))).Where(c => c.enabled).ToArray(); }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : ScreenWidth; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : ScreenHeight; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }
        float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        // Height of the view at a depth: fixed for an orthographic camera, growing for a perspective one.
        float ViewHeight(float depth) { return orthographic ? 2f * orthographicSize : 2f * depth * TanHalf; }

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            var local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float h = ViewHeight(local.z);
            return new Vector3(0.5f + local.x / (h * aspect), 0.5f + local.y / h, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 viewport)
        {
            float h = ViewHeight(viewport.z);
            var local = new Vector3((viewport.x - 0.5f) * h * aspect, (viewport.y - 0.5f) * h, viewport.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            return ViewportToWorldPoint(new Vector3(screen.x / pixelWidth, screen.y / pixelHeight, screen.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var v = WorldToViewportPoint(world);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Ray ViewportPointToRay(Vector3 viewport)
        {
            var origin = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 screen)
        {
            return ViewportPointToRay(new Vector3(screen.x / pixelWidth, screen.y / pixelHeight, 0));
        }

        // Left, right, bottom, top, near and far, their normals pointing into the view.
        internal Plane[] FrustumPlanes()
        {
            // The side planes are built from the field of view even for an orthographic camera,
            // unlike Unity, which gives parallel side planes from its orthographic projection.
            float ty = TanHalf, tx = ty * aspect;
            var rot = transform.rotation;
            var pos = transform.position;
            var forward = rot * Vector3.forward;
            return new[]
            {
                new Plane(rot * new Vector3(1, 0, tx).normalized, pos),
                new Plane(rot * new Vector3(-1, 0, tx).normalized, pos),
                new Plane(rot * new Vector3(0, 1, ty).normalized, pos),
                new Plane(rot * new Vector3(0, -1, ty).normalized, pos),
                new Plane(forward, pos + forward * nearClipPlane),
                new Plane(-forward, pos + forward * farClipPlane),
            };
        }
    }

    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) { return camera.FrustumPlanes(); }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var p in planes)
            {
                var far = bounds.center + new Vector3(
                    p.normal.x >= 0 ? bounds.extents.x : -bounds.extents.x,
                    p.normal.y >= 0 ? bounds.extents.y : -bounds.extents.y,
                    p.normal.z >= 0 ? bounds.extents.z : -bounds.extents.z);
                if (p.GetDistanceToPoint(far) < 0) return false;
            }
            return true;
        }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored and nothing is allocated, unlike Unity, which uses it for
        /// the depth buffer's bit count.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    // A placeholder material: it only holds the colours, offsets and vectors set on it.
    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        Dictionary<int, Vector3> vectors = new Dictionary<int, Vector3>();

        /// <summary>
        /// Unity has no Material constructor that takes a colour; this one only seeds _TintColor
        /// with the tint.
        /// </summary>
        public Material(Color tint)
        {
            colors["_TintColor"] = tint;
        }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            vectors = new Dictionary<int, Vector3>(source.vectors);
        }

        public Color GetColor(string property) { colors.TryGetValue(property, out var c); return c; }
        public void SetColor(string property, Color value) { colors[property] = value; }
        public Vector2 GetTextureOffset(string property) { offsets.TryGetValue(property, out var v); return v; }
        public void SetTextureOffset(string property, Vector2 value) { offsets[property] = value; }
        public Vector3 GetVector(int id) { vectors.TryGetValue(id, out var v); return v; }
        public void SetVector(int id, Vector3 value) { vectors[id] = value; }
    }

    public class Renderer : Behaviour
    {
        public Material sharedMaterial;
        [NonSerialized] bool ownMaterial;

        // As in the engine, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!ownMaterial && sharedMaterial != null)
                {
                    // The copy keeps the source's name, unlike Unity, which appends " (Instance)"
                    // to the name of a material made this way.
                    sharedMaterial = new Material(sharedMaterial);
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownMaterial = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        public Vector3 GetPosition(int index) { return positions[index]; }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public void SetPositions(Vector3[] values) { positions = (Vector3[])values.Clone(); }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 1f;
        [NonSerialized] public int clears;

        /// <summary>
        /// Only the number of calls is counted, unlike Unity, which removes the trail's points.
        /// </summary>
        public void Clear() { clears++; }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }

    // Particles are counted, not drawn: each lives startLifetime seconds of scaled time.
    public class ParticleSystem : Behaviour, ITicking
    {
        public float duration = 1f;
        public bool loop = true;
        public bool playOnAwake = true;
        public float startLifetime = 1f;
        public float rate = 10f;
        public int burst;
        public bool emissionEnabled = true;
        [NonSerialized] bool playing;
        [NonSerialized] float time;
        [NonSerialized] float emitCarry;
        [NonSerialized] bool burstDone;
        [NonSerialized] List<float> particles = new List<float>();

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return new MinMaxCurve(system.rate); } set { system.rate = value.constant; } }
        }

        public EmissionModule emission { get { return new EmissionModule { system = this }; } }
        public int particleCount { get { return particles.Count; } }
        public bool isPlaying { get { return playing; } }

        public void Play() { playing = true; time = 0; burstDone = false; }
        public void Stop() { playing = false; }
        public void Clear() { particles.Clear(); }
        public bool IsAlive() { return playing || particles.Count > 0; }

        internal override void Enabled() { if (playOnAwake) Play(); }

        void ITicking.Tick()
        {
            float dt = Time.deltaTime;
            for (int i = particles.Count - 1; i >= 0; i--)
                if ((particles[i] -= dt) <= 0) particles.RemoveAt(i);
            if (!playing) return;
            // The burst fires once per Play, unlike Unity, which repeats bursts on each cycle of a
            // looping system.
            if (!burstDone) { burstDone = true; Emit(burst); }
            if (emissionEnabled)
            {
                emitCarry += rate * dt;
                int n = (int)emitCarry;
                emitCarry -= n;
                Emit(n);
            }
            time += dt;
            if (!loop && time >= duration) playing = false;
        }

        void Emit(int count)
        {
            for (int i = 0; i < count; i++) particles.Add(startLifetime);
        }
    }


    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public static class RectTransformUtility
    {
        // The point in the rectangle's local space; an overlay canvas has its world in screen pixels.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera is ignored and the result is always true, unlike Unity, which projects
            // through a given camera and gives false when the ray misses the rectangle's plane.
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }
    }
}
