// Stand-in for Unity's built-in components (cameras, renderers, colliders and physics, particles,
// audio, legacy animation), Gizmos and Social, written for this project; not Unity's code.
// Nothing is drawn or heard: each part keeps the state that the scripts read back. Cameras are
// orthographic and look along +z; box colliders are hit-tested as world-aligned boxes, and a
// collider that comes to overlap a trigger collider sends OnTriggerEnter.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// Unity's default orthographic size is 5; here a new camera starts at 384.
        /// </summary>
        public float orthographicSize = 384f;
        public float depth;
        public int cullingMask = -1;
        float? _aspect;

        public float aspect { get { return _aspect ?? (float)Screen.width / Screen.height; } set { _aspect = value; } }

        public static Camera main
        {
            get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); }
        }

        public static Camera[] allCameras
        {
            get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray(); }
        }

        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var c = transform.position;
            return new Vector3((w.x - c.x) / UnitsPerPixel + Screen.width / 2f, (w.y - c.y) / UnitsPerPixel + Screen.height / 2f, w.z - c.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            var origin = ScreenToWorldPoint(new Vector3(p.x, p.y, 0f));
            return new Ray(origin, Vector3.forward);
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture2D : Texture
    {
        public FilterMode filterMode = FilterMode.Bilinear;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mipmap arguments are ignored here; only the size is kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        /// <summary>
        /// ReadPixels and Apply do nothing here, unlike Unity, where ReadPixels copies pixels from
        /// the active render target and Apply uploads the texture's pixels.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = Vector2.one;

        public Material(Shader shader) { this.shader = shader; }

        public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        Material _material;
        /// <summary>What the renderer draws, in local units (set by the sprite and text stand-ins).</summary>
        internal Func<Bounds> localBounds;

        public Material sharedMaterial { get { return _material ?? (_material = new Material((Shader)null)); } set { _material = value; } }
        /// <summary>
        /// In Unity, reading material gives the renderer its own copy of the shared material; here
        /// both properties give the same instance, so a change made through material also changes
        /// any other renderer that was assigned that instance.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { _material = value; } }

        public Bounds bounds
        {
            get
            {
                var local = localBounds != null ? localBounds() : new Bounds(Vector3.zero, Vector3.zero);
                var s = transform.lossyScale;
                var size = Vector3.Scale(local.size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(local.center), size);
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color32[] colors32 = new Color32[0];
        public int[] triangles = new int[0];
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;
        public Mesh mesh { get { return _mesh ?? (_mesh = new Mesh()); } set { _mesh = value; } }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            float t;
            if (!enabled || !gameObject.activeInHierarchy || !Intersect(ray, bounds, out t) || t > distance) return false;
            // The normal here always points back along the ray, unlike Unity, which gives the
            // surface normal of the face that was hit.
            hitInfo = new RaycastHit { point = ray.GetPoint(t), distance = t, collider = this, normal = -ray.direction };
            return true;
        }

        internal static bool Intersect(Ray ray, Bounds b, out float t)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            t = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i], min = b.min[i], max = b.max[i];
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < min || o > max) return false;
                    continue;
                }
                float t1 = (min - o) / d, t2 = (max - o) / d;
                if (t1 > t2) { var x = t1; t1 = t2; t2 = x; }
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmax < 0) return false;
            t = Math.Max(tmin, 0f);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center;

        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)));
            }
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static RaycastHit[] RaycastAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                RaycastHit h;
                if (c.Raycast(ray, out h, distance)) hits.Add(h);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(ray, distance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// OnTriggerEnter to both objects when a collider first overlaps a trigger collider; the
        /// colliders are walked only while a behaviour has the message.
        /// </summary>
        internal static void SendTriggerMessages()
        {
            var now = new HashSet<(Collider, Collider)>();
            if (PlayerLoop.behaviours.Any(mb => LifeCycle.Has(mb, "OnTriggerEnter")))
            {
                var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
                for (int i = 0; i < colliders.Length; i++)
                    for (int j = i + 1; j < colliders.Length; j++)
                    {
                        Collider a = colliders[i], b = colliders[j];
                        // Unlike Unity, no Rigidbody is needed here for a trigger to fire, and
                        // this method sends only the enter message, with no OnTriggerStay or
                        // OnTriggerExit.
                        if (!a.isTrigger && !b.isTrigger || !a.bounds.Intersects(b.bounds)) continue;
                        now.Add((a, b));
                        if (touching.Contains((a, b))) continue;
                        a.gameObject.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
                        b.gameObject.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
                    }
            }
            touching = now;
        }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public bool playOnAwake = true;
        public bool loop = true;
        public bool enableEmission = true;
        public float emissionRate = 10f;
        public float duration = 5f;
        public float startLifetime = 5f;
        public float startRotation;
        public float playbackSpeed = 1f;
        public float time;
        bool playing, paused;
        float startedAt;

        float Elapsed { get { return (Time.time - startedAt) * playbackSpeed; } }
        public bool isPlaying { get { return playing && !paused && (loop || Elapsed < duration + startLifetime); } }

        IEnumerable<ParticleSystem> WithChildren(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play(bool withChildren = true)
        {
            foreach (var p in WithChildren(withChildren))
            {
                if (!p.paused) p.startedAt = Time.time;
                p.playing = true; p.paused = false;
            }
        }

        public void Stop(bool withChildren = true) { foreach (var p in WithChildren(withChildren)) { p.playing = false; p.paused = false; } }
        public void Pause(bool withChildren = true) { foreach (var p in WithChildren(withChildren)) if (p.playing) p.paused = true; }
        /// <summary>
        /// Clear does nothing here; in Unity it removes the live particles.
        /// </summary>
        public void Clear(bool withChildren = true) { }
        public bool IsAlive(bool withChildren = true) { return WithChildren(withChildren).Any(p => p.isPlaying || p.paused); }
    }

    public class AudioClip : Object
    {
        /// <summary>A blank clip lasts one second.</summary>
        public float length { get { return 1f; } }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        bool playing;
        float startedAt;

        /// <summary>
        /// In Unity, time is the playback position within the clip; here it keeps growing while the
        /// source plays, past the clip's length when looping, and pitch does not scale it.
        /// </summary>
        public float time { get { return playing ? Time.unscaledTime - startedAt : 0f; } set { startedAt = Time.unscaledTime - value; } }

        public bool isPlaying
        {
            get { return playing && clip != null && (loop || time < clip.length / Math.Max(pitch, 0.01f)); }
        }

        public void Play() { playing = true; startedAt = Time.unscaledTime; }
        public void Stop() { playing = false; }
        /// <summary>
        /// PlayOneShot does nothing here, unlike Unity, which plays the clip once at the given
        /// volume scale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class AnimationState
    {
        internal Animation owner;
        internal bool playing;
        float storedTime, playedAt;
        public string name;
        public float speed = 1f;
        public float length = 1f;
        public bool enabled;
        public WrapMode wrapMode;

        public float time
        {
            get { return storedTime + (playing ? (Time.time - playedAt) * speed : 0f); }
            set { storedTime = value; playedAt = Time.time; }
        }

        internal void Start() { storedTime = time; playedAt = Time.time; playing = enabled = true; }
        internal void Halt() { storedTime = time; playing = enabled = false; storedTime = 0f; }
        internal bool Running { get { return playing && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || time < length); } }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public WrapMode wrapMode;
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                if (!states.TryGetValue(name, out s))
                    states[name] = s = new AnimationState { owner = this, name = name, wrapMode = wrapMode, length = clip != null && clip.name == name ? clip.length : 1f };
                return s;
            }
        }

        public bool isPlaying { get { return states.Values.Any(s => s.Running); } }

        public bool Play() { return clip != null && Play(clip.name); }

        /// <summary>
        /// Returns true for any name here, unlike Unity, which returns false when the animation
        /// cannot be played.
        /// </summary>
        public bool Play(string animation)
        {
            foreach (var s in states.Values) if (s.name != animation) s.Halt();
            var st = this[animation];
            if (!st.Running) st.time = 0f;
            st.Start();
            return true;
        }

        public void Stop() { foreach (var s in states.Values) s.Halt(); }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    /// <summary>The platform's social service: no user is ever signed in.</summary>
    public static class Social
    {
        static ISocialPlatform active = new OfflinePlatform();
        public static ISocialPlatform Active { get { return active; } set { active = value; } }
        public static ILocalUser localUser { get { return active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { active.ReportProgress(achievementID, progress, callback); }
        public static void LoadAchievements(Action<IAchievement[]> callback) { active.LoadAchievements(callback); }
        public static void ShowAchievementsUI() { active.ShowAchievementsUI(); }

        class OfflinePlatform : ISocialPlatform
        {
            readonly LocalUser user = new LocalUser();
            public ILocalUser localUser { get { return user; } }
            public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
            public void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
            public void ShowAchievementsUI() { Debug.Log("Social: not signed in, no achievements UI"); }
        }

        class LocalUser : ILocalUser
        {
            public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
    }
}

namespace UnityEngine.UI
{
    /// <summary>Unity's UI namespace is imported by some scripts and nothing of it is used.</summary>
    internal static class Unused { }
}
