// Stand-in for the Unity engine (not Unity): a tiny scene model with only the members the game's
// scripts call. The camera is orthographic at the origin, looks along +z and maps one world unit to
// one screen pixel; a collider is its box bounds. EngineHost plays the engine's loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>Keeps the object's GameObject when EngineHost.LoadScene clears the scene.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            (target as GameObject ?? ((Component)target).gameObject).keptOnLoad = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;

        /// <summary>The parent object, standing in for the engine's transform hierarchy.</summary>
        public GameObject parent;

        public GameObject(string name)
        {
            this.name = name;
            EngineHost.scene.Add(this);
        }

        /// <summary>Awake runs at once, as the engine does; Start waits for the next frame.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                EngineHost.Send(behaviour, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() where T : Component
        {
            for (GameObject current = gameObject; current != null; current = current.parent)
            {
                T component = current.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return null;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineHost.invokes.Add(new EngineHost.Invoke { behaviour = this, method = methodName, next = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke()
        {
            EngineHost.invokes.RemoveAll(invoke => invoke.behaviour == this);
        }
    }

    public class Collider : Component
    {
        public Bounds bounds;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            bool hit = bounds.IntersectRay(ray, out float distance) && distance <= maxDistance;
            hitInfo = hit ? new RaycastHit { collider = this, distance = distance } : default(RaycastHit);
            return hit;
        }
    }

    /// <summary>A 2D collider is hit as a flat box at the depth of its bounds' center.</summary>
    public class Collider2D : Component
    {
        public Bounds bounds;
    }

    public class Material
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    /// <summary>The host sets isVisible; the next frame tells the object's scripts of a change.</summary>
    public class Renderer : Component
    {
        public bool isVisible;
        internal bool wasVisible;
        public Material material = new Material();
    }

    public class Camera : Component
    {
        public static Camera main => EngineHost.All<Camera>().FirstOrDefault();

        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, position.y, 0f), new Vector3(0f, 0f, 1f));

        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }

    public class RectTransform : Component
    {
        public Vector3 position;
        public Vector3 lossyScale = new Vector3(1f, 1f, 1f);
        public Rect rect;
        public Vector2 anchoredPosition;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public static class Physics
    {
        /// <summary>The nearest 3D collider on the ray.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            foreach (Collider collider in EngineHost.All<Collider>())
            {
                if (collider.Raycast(ray, out RaycastHit hit, maxDistance) && (hitInfo.collider == null || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                }
            }
            return hitInfo.collider != null;
        }
    }

    public static class Physics2D
    {
        public static RaycastHit2D GetRayIntersection(Ray ray) => GetRayIntersectionAll(ray).FirstOrDefault();

        /// <summary>Every 2D collider on the ray, nearest first.</summary>
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray)
        {
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D collider in EngineHost.All<Collider2D>())
            {
                Bounds flat = new Bounds(collider.bounds.center, new Vector3(collider.bounds.size.x, collider.bounds.size.y, 0f));
                if (flat.IntersectRay(ray, out float distance))
                {
                    hits.Add(new RaycastHit2D { collider = collider, distance = distance });
                }
            }
            return hits.OrderBy(hit => hit.distance).ToArray();
        }
    }

    public static class GeometryUtility
    {
        /// <summary>The camera sees the screen's rectangle from z 0 to z 1000.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return new[]
            {
                new Plane(new Vector3(1f, 0f, 0f), 0f), new Plane(new Vector3(-1f, 0f, 0f), Screen.width),
                new Plane(new Vector3(0f, 1f, 0f), 0f), new Plane(new Vector3(0f, -1f, 0f), Screen.height),
                new Plane(new Vector3(0f, 0f, 1f), 0f), new Plane(new Vector3(0f, 0f, -1f), 1000f)
            };
        }

        /// <summary>False when the box lies wholly on the outer side of any plane.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane plane in planes)
            {
                float reach = 0f;
                for (int i = 0; i < 3; i++)
                {
                    reach += plane.normal[i] * (plane.normal[i] >= 0f ? bounds.max[i] : bounds.min[i]);
                }
                if (reach + plane.distance < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public static class Screen
    {
        public static int width, height;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static bool buttonDown, buttonUp;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonDown(int button) => button == 0 && buttonDown;

        public static bool GetMouseButtonUp(int button) => button == 0 && buttonUp;
    }

    /// <summary>
    /// Keeps its values in one JSON file, the PLAYERPREFS_FILE environment variable's path or else
    /// playerprefs.json in the working folder. The file is read on first use, and read again when
    /// that path changes; Save writes it.
    /// </summary>
    public static class PlayerPrefs
    {
        private static string loadedPath;
        private static Dictionary<string, string> values;

        private static Dictionary<string, string> Values
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.json";
                if (path != loadedPath)
                {
                    loadedPath = path;
                    values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save() => File.WriteAllText(loadedPath, JsonSerializer.Serialize(Values));
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);
    }

    public class DisallowMultipleComponent : Attribute
    {
    }

    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    public class HideInInspector : Attribute
    {
    }
}
