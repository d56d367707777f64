// Stand-in for the Unity engine: the frame loop that sends the scripts their messages, runs
// coroutines and loads scenes. The host registers scene builders and steps the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static int frameCount;
        internal static string pendingScene;

        /// <summary>The host's builders, by scene name: each creates that scene's objects.</summary>
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        public static string sceneName { get; private set; }

        /// <summary>Every object of the loaded scene, active or not; prefabs are not among them.</summary>
        public static IReadOnlyList<GameObject> objects => scene;

        /// <summary>Starts the game afresh with the named scene: time at 0, Random seeded, no input.</summary>
        public static void Start(string firstScene)
        {
            frameCount = 0;
            Random.InitState(0);
            Screen.SetResolution(1024, 768, false);
            Input.Reset();
            Load(firstScene);
        }

        /// <summary>Takes a built object and its children out of the scene, to serve as a prefab.</summary>
        public static GameObject MakePrefab(GameObject root)
        {
            scene.Remove(root);
            foreach (var child in root.transform.children)
            {
                MakePrefab(child.gameObject);
            }
            return root;
        }

        /// <summary>One frame: Starts, mouse messages, Updates, coroutines, then a pending scene load.</summary>
        public static void Step()
        {
            frameCount++;
            for (int i = 0; i < scene.Count; i++)
            {
                if (scene[i].activeInHierarchy)
                {
                    foreach (var behaviour in Behaviours(scene[i]).Where(b => !b.started))
                    {
                        behaviour.started = true;
                        Send(behaviour, "Start");
                    }
                }
            }
            Vector2 mouse = Camera.main.ScreenPointToRay(Input.mousePosition).origin;
            foreach (var collider in Physics.Colliders().Where(c => Vector2.Distance(c.transform.position, mouse) <= c.worldRadius))
            {
                foreach (var behaviour in Behaviours(collider.gameObject))
                {
                    Send(behaviour, "OnMouseOver");
                    if (Input.GetMouseButtonDown(0))
                    {
                        Send(behaviour, "OnMouseDown");
                    }
                }
            }
            foreach (var gameObject in scene.ToArray())
            {
                foreach (var behaviour in Behaviours(gameObject).Where(b => b.started))
                {
                    if (gameObject.activeInHierarchy && !gameObject.destroyed)
                    {
                        Send(behaviour, "Update");
                    }
                }
            }
            Resume(r => r.wait is WaitForSeconds && Time.now + 1e-6 >= r.resumeAt);
            Resume(r => r.wait is WaitForEndOfFrame);
            if (pendingScene != null)
            {
                Load(pendingScene);
            }
            Input.EndFrame();
        }

        static void Load(string name)
        {
            pendingScene = null;
            foreach (var gameObject in scene.ToArray())
            {
                gameObject.MarkDestroyed();
            }
            routines.Clear();
            sceneName = name;
            scenes[name]();
            foreach (var behaviour in scene.ToArray().SelectMany(Behaviours))
            {
                Send(behaviour, "Awake");
            }
        }

        static IEnumerable<MonoBehaviour> Behaviours(GameObject gameObject) => gameObject.components.OfType<MonoBehaviour>().ToArray();

        /// <summary>Calls the message on the most derived declaration, public or not; an exception is logged, as the engine does.</summary>
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            var key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var type = behaviour.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
                messages[key] = method;
            }
            try
            {
                method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public object wait;
            public double resumeAt;
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body) => Advance(new Routine { owner = owner, body = body });

        static void Advance(Routine routine)
        {
            routines.Remove(routine);
            try
            {
                if (!routine.body.MoveNext())
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return;
            }
            routine.wait = routine.body.Current;
            if (routine.wait is WaitForSeconds w)
            {
                routine.resumeAt = Time.now + w.seconds;
            }
            routines.Add(routine);
        }

        static void Resume(Func<Routine, bool> ready)
        {
            foreach (var routine in routines.Where(ready).ToArray())
            {
                if (routines.Contains(routine))
                {
                    Advance(routine);
                }
            }
        }

        /// <summary>Drops the coroutines of destroyed or deactivated objects.</summary>
        internal static void StopCoroutines() =>
            routines.RemoveAll(r => r.owner.destroyed || !r.owner.gameObject.activeInHierarchy);
    }

    public class WaitForEndOfFrame
    {
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        internal static double now => Engine.frameCount / 60.0;
        public static float time => (float)now;
        public static float deltaTime => 1 / 60f;
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum KeyCode
    {
        R
    }

    /// <summary>Set by the host each frame; a press counts as down on the next frame only.</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> down = new HashSet<string>();

        /// <summary>Host side: "Jump", "Cancel", "R", or "Mouse0" / "Mouse1".</summary>
        public static void Press(string button) => down.Add(button);

        public static void SetAxisRaw(string axis, float value) => axes[axis] = value;

        public static bool GetButtonDown(string button) => down.Contains(button);

        public static bool GetMouseButtonDown(int button) => down.Contains("Mouse" + button);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key.ToString());

        public static float GetAxisRaw(string axis) => axes.TryGetValue(axis, out float value) ? value : 0;

        internal static void EndFrame() => down.Clear();

        internal static void Reset()
        {
            down.Clear();
            axes.Clear();
            mousePosition = new Vector3(0, 0, 0);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The load finishes at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
    }
}

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute
    {
    }
}
