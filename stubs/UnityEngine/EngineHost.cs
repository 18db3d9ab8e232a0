// Stand-in for the Unity engine (not Unity): the engine's loop, the stand-in's own entry that a
// host (the example, the tests) calls in place of the engine running a scene.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class Invoke
        {
            public MonoBehaviour behaviour;
            public string method;
            public float next;
            public float rate;
        }

        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Invoke> invokes = new List<Invoke>();

        internal static IEnumerable<T> All<T>() where T : Component => scene.SelectMany(gameObject => gameObject.components.OfType<T>());

        /// <summary>
        /// Calls a script's method by name, public or private, as the engine does; what it throws is
        /// logged to the standard error stream and the frame goes on.
        /// </summary>
        internal static void Send(MonoBehaviour behaviour, string method, params object[] args)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                info?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (System.Exception exception)
            {
                System.Console.Error.WriteLine(exception);
            }
        }

        /// <summary>Loads an empty scene: only the objects kept by DontDestroyOnLoad stay.</summary>
        public static void LoadScene()
        {
            scene.RemoveAll(gameObject => !gameObject.keptOnLoad);
            invokes.RemoveAll(invoke => !invoke.behaviour.gameObject.keptOnLoad);
        }

        /// <summary>The mouse position, and whether button 0 goes down or up, for the next frame.</summary>
        public static void SetMouse(Vector3 position, bool buttonDown, bool buttonUp)
        {
            Input.mousePosition = position;
            Input.buttonDown = buttonDown;
            Input.buttonUp = buttonUp;
        }

        /// <summary>
        /// One frame: advances Time, calls Start (once) and Update on every script, the methods that
        /// InvokeRepeating scheduled and whose time has come, then OnBecameVisible or
        /// OnBecameInvisible where a Renderer's isVisible changed.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<MonoBehaviour> behaviours = All<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            behaviours.ForEach(behaviour => Send(behaviour, "Update"));
            foreach (Invoke invoke in invokes.ToList())
            {
                if (invokes.Contains(invoke) && invoke.next <= Time.time)
                {
                    invoke.next += invoke.rate;
                    Send(invoke.behaviour, invoke.method);
                }
            }
            foreach (Renderer renderer in All<Renderer>().Where(renderer => renderer.isVisible != renderer.wasVisible).ToList())
            {
                renderer.wasVisible = renderer.isVisible;
                foreach (MonoBehaviour behaviour in renderer.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    Send(behaviour, renderer.isVisible ? "OnBecameVisible" : "OnBecameInvisible");
                }
            }
            Input.buttonDown = Input.buttonUp = false;
        }

        /// <summary>Tells every script that the application is paused or resumed.</summary>
        public static void SetApplicationPause(bool paused)
        {
            All<MonoBehaviour>().ToList().ForEach(behaviour => Send(behaviour, "OnApplicationPause", paused));
        }
    }
}
