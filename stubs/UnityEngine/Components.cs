// Stand-in for the Unity engine: camera, physics queries, sprites, animators and audio. Nothing is
// drawn or heard; each keeps the state a player would see or hear, for the host to read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>An orthographic camera: orthographicSize world units above and below its centre.</summary>
    public class Camera : Component
    {
        public float orthographicSize = 5;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        float UnitsPerPixel => 2 * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (screen.x - Screen.width / 2f) * UnitsPerPixel,
                centre.y + (screen.y - Screen.height / 2f) * UnitsPerPixel, centre.z + screen.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 centre = transform.position;
            return new Vector3((world.x - centre.x) / UnitsPerPixel + Screen.width / 2f,
                (world.y - centre.y) / UnitsPerPixel + Screen.height / 2f, world.z - centre.z);
        }

        public Ray ScreenPointToRay(Vector3 screen) => new Ray { origin = ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0)) };
    }

    public struct Ray
    {
        public Vector3 origin;
    }

    public static class Physics
    {
        internal static IEnumerable<SphereCollider> Colliders() =>
            Engine.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<SphereCollider>()).ToArray();

        /// <summary>The sphere colliders, on active objects, whose world sphere meets the query sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Colliders().Where(c => Vector3.Distance(c.transform.position, position) <= radius + c.worldRadius).ToArray();
    }

    public struct Bounds
    {
        public Vector3 size;
    }

    public abstract class Collider : Component
    {
        public abstract Bounds bounds { get; }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal float worldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            }
        }

        public override Bounds bounds => new Bounds { size = new Vector3(2 * worldRadius, 2 * worldRadius, 2 * worldRadius) };
    }

    /// <summary>A blank, named placeholder.</summary>
    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
    }

    /// <summary>No state machine: it keeps its parameters, and the last trigger as its state.</summary>
    public class Animator : Component
    {
        public float speed = 1;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public string state { get; private set; }

        public void SetTrigger(string name) => state = name;

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
    }

    /// <summary>A blank, named placeholder.</summary>
    public class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    /// <summary>Plays nothing audible: it records the clips it was asked to play, for the host to show.</summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;

        public List<AudioClip> played { get; } = new List<AudioClip>();

        public void Play() => played.Add(clip);

        public void Stop()
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale) => played.Add(clip);
    }

    /// <summary>Editor drawing: there is no editor here, so nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
