// Headless stand-in of the Unity engine written for this project (no renderer): camera, textures, sprites,
// renderers, particles, audio and animator; nothing is drawn, heard or animated (audio prints what it plays,
// the animator calls its clip's events).
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// An orthographic camera over a 640 x 960 screen at 100 pixels per world unit, centred on its
    /// position: world = position + (screen - (320, 480)) / 100.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        internal const float PixelsPerUnit = 100f;
        public bool orthographic = true;
        public float orthographicSize = 4.8f;   // the mapping above; stored only

        /// <summary>The enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in EngineLoop.s_cameras)
                    if (!c.m_destroyed && c.m_enabled && c.m_gameObject.tag == "MainCamera" && c.m_gameObject.activeInHierarchy) return c;
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) / PixelsPerUnit, c.y + (p.y - Screen.height / 2f) / PixelsPerUnit, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3((p.x - c.x) * PixelsPerUnit + Screen.width / 2f, (p.y - c.y) * PixelsPerUnit + Screen.height / 2f, p.z - c.z);
        }
    }

    public enum TextureFormat { RGBA32 = 4 }

    /// <summary>Pixels in memory, rows from the bottom as in Unity; EncodeToPNG makes real PNG bytes.</summary>
    public sealed class Texture2D : Object
    {
        readonly int width, height;
        readonly Color[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
            Array.Fill(m_pixels, new Color(205f / 255f, 205f / 255f, 205f / 255f, 205f / 255f));   // Unity's new texture: grey 205
        }

        /// <summary>Outside coordinates wrap around (Unity's default Repeat mode).</summary>
        public Color GetPixel(int x, int y)
        {
            x = ((x % width) + width) % width;
            y = ((y % height) + height) % height;
            return m_pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = color;
        }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            var info = new Hjg.Pngcs.ImageInfo(width, height, 8, true);
            using (var ms = new MemoryStream())
            {
                var png = new Hjg.Pngcs.PngWriter(ms, info) { ShouldCloseStream = false };
                var row = new int[width * 4];
                for (int r = 0; r < height; r++)
                {
                    int y = height - 1 - r;   // PNG rows go top down
                    for (int x = 0; x < width; x++)
                    {
                        var c = m_pixels[y * width + x];
                        row[x * 4] = Byte(c.r); row[x * 4 + 1] = Byte(c.g); row[x * 4 + 2] = Byte(c.b); row[x * 4 + 3] = Byte(c.a);
                    }
                    png.WriteRowInt(row, r);
                }
                png.End();
                return ms.ToArray();
            }
        }
        static int Byte(float v) => (int)Math.Round(Mathf.Clamp01(v) * 255f);
    }

    /// <summary>A part of a texture. rect and pivot are in pixels; bounds are in world units (pixels / pixelsPerUnit).</summary>
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>pivot is given normalized (0..1) as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };

        public Bounds bounds => new Bounds(
            new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit, 0),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary>The sprite's box in world space (axis-aligned).</summary>
        public Bounds bounds
        {
            get
            {
                var t = transform;
                if (sprite == null) return new Bounds(t.position, Vector3.zero);
                var b = sprite.bounds;
                Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
                for (int i = 0; i < 4; i++)
                {
                    var p = (Vector2)t.TransformPoint(new Vector3(b.center.x + ((i & 1) == 0 ? -1 : 1) * b.extents.x, b.center.y + ((i & 2) == 0 ? -1 : 1) * b.extents.y, 0));
                    min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
                    max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
                }
                return new Bounds(new Vector3((min.x + max.x) / 2, (min.y + max.y) / 2, t.position.z), new Vector3(max.x - min.x, max.y - min.y, 0));
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[2];
        public int positionCount
        {
            get => m_positions.Length;
            set { var p = m_positions; Array.Resize(ref p, Math.Max(0, value)); m_positions = p; }
        }
        public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    /// <summary>Effects are not simulated: Emit does nothing.</summary>
    public sealed class ParticleSystem : Component
    {
        public void Emit(int count) { }
    }

    /// <summary>A sound by name. Make one with AudioClip.Create(name, lengthSamples, channels, frequency, false).</summary>
    public sealed class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name };
    }

    /// <summary>Play prints "[music] clip" for a looping source, else "[sound] clip".</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        /// <summary>Stored only: nothing plays by itself here (the start sets it false, as the scenes did).</summary>
        public bool playOnAwake = true;

        public void Play()
        {
            if (clip == null) return;
            EngineLoop.Log((loop ? "[music] " : "[sound] ") + clip.name);
        }
        /// <summary>Nothing plays on here, so there is nothing to stop.</summary>
        public void Stop() { }
    }

    /// <summary>
    /// The clips are art and are not rebuilt; only their events are kept, as the start gives them
    /// (method name, time in seconds). The clip plays when the object becomes active and at SetTrigger,
    /// on scaled game time; each event calls its method by name, private ones included, on the scripts
    /// of this object. An object made inactive stops its clip. Without events nothing happens.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        public (string method, float time)[] events = new (string, float)[0];
        [NonSerialized] bool m_active;
        [NonSerialized] double m_start;
        [NonSerialized] int m_next = int.MaxValue;

        public void SetTrigger(string name) { if (m_gameObject.activeInHierarchy) Play(); }

        void Play()
        {
            m_start = EngineLoop.s_time;
            m_next = 0;
            if (events.Length > 0 && !EngineLoop.s_animators.Contains(this)) EngineLoop.s_animators.Add(this);
        }

        /// <summary>Plays from the start when the object has become active; stops when it is inactive.</summary>
        internal void UpdateActive()
        {
            bool active = m_gameObject.activeInHierarchy;
            if (active && !m_active) Play();
            else if (!active) m_next = int.MaxValue;
            m_active = active;
        }

        internal bool Playing => !m_destroyed && m_next < events.Length;

        /// <summary>Calls the events that are due.</summary>
        internal void Step()
        {
            while (!m_destroyed && m_next < events.Length && EngineLoop.s_time - m_start >= events[m_next].time - 1e-5)
            {
                var method = events[m_next++].method;
                bool received = false;
                foreach (var c in m_gameObject.m_components.ToArray())
                    if (c is MonoBehaviour b && !b.m_destroyed && Messages.Find(b.GetType(), method) != null)
                    {
                        received = true;
                        Messages.Send(b, method);
                    }
                if (!received) Debug.LogError("AnimationEvent '" + method + "' on " + name + " has no receiver!");
            }
        }
    }
}
