// Stand-in for Unity's built-in components and assets the game uses: Camera (orthographic
// screen/world mapping), SpriteRenderer, Sprite, Texture2D, BoxCollider2D with
// Physics2D.OverlapPointAll, AudioSource/AudioClip (keeps play state, logs what plays), Canvas
// and CanvasGroup. Nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;

        /// <summary>First enabled camera on an active object tagged "MainCamera" or named "Main Camera", else the first one.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject go in Engine.AllObjects(true))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c == null || !c.enabled) continue;
                    if (go.tag == "MainCamera" || go.name == "Main Camera") return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        /// <summary>Orthographic, camera rotation ignored; screen z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float u = UnitsPerPixel;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * u, c.y + (p.y - Screen.height / 2f) * u, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float u = UnitsPerPixel;
            return new Vector3((p.x - c.x) / u + Screen.width / 2f, (p.y - c.y) / u + Screen.height / 2f, p.z - c.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    /// <summary>A blank sprite: a name and a size, no pixels.</summary>
    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public Sprite() { }
        public Sprite(string name) { objName = name; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, objName = texture != null ? texture.name : "" };
        }
    }

    /// <summary>Keeps the bytes it is given; the size is read from a PNG header.</summary>
    public class Texture2D : Object
    {
        public int width, height;
        internal byte[] data;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public bool LoadImage(byte[] bytes)
        {
            data = bytes;
            if (bytes == null || bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G') return false;
            width = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
            height = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
            return true;
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public virtual bool OverlapPoint(Vector2 point) { return false; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        /// <summary>The point is taken into the collider's local space, so position, scale and rotation all count.</summary>
        public override bool OverlapPoint(Vector2 point)
        {
            Vector3 l = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return Math.Abs(l.x - offset.x) <= size.x / 2f && Math.Abs(l.y - offset.y) <= size.y / 2f;
        }
    }

    public static class Physics2D
    {
        /// <summary>Enabled colliders on active objects that contain the point, by increasing z.</summary>
        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            List<Collider2D> hits = new List<Collider2D>();
            foreach (GameObject go in Engine.AllObjects(true))
                foreach (Collider2D c in go.GetComponents<Collider2D>())
                    if (c.enabled && c.OverlapPoint(point)) hits.Add(c);
            hits.Sort((a, b) => a.transform.position.z.CompareTo(b.transform.position.z));
            return hits.ToArray();
        }
    }

    public class AudioClip : Object
    {
        public AudioClip() { }
        public AudioClip(string name) { objName = name; }
    }

    /// <summary>Keeps its play state and logs what would be heard.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        bool playing, paused;
        public bool isPlaying { get { return playing; } }

        static string ClipName(AudioClip c) { return c != null ? c.name : "(no clip)"; }
        public void Play() { playing = true; paused = false; Debug.Log("[audio] " + name + " plays " + ClipName(clip)); }
        public void PlayDelayed(float delay) { playing = true; paused = false; Debug.Log("[audio] " + name + " plays " + ClipName(clip) + " in " + delay + "s"); }
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { Debug.Log("[audio] " + name + " plays once " + ClipName(c)); }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { if (playing) { playing = false; paused = true; } }
        public void UnPause() { if (paused) { playing = true; paused = false; } }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
