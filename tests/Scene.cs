using UnityEngine;
using Xunit;

// The stand-in holds one static scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds a scene in the engine stand-in as a game's scene holds it: a camera on a 1000x500 screen
/// and boxes given by their lower-left screen corner, size and depth.
/// </summary>
internal static class Scene
{
    public static void New()
    {
        EngineHost.LoadScene();
        Screen.width = 1000;
        Screen.height = 500;
        new GameObject("camera").AddComponent<Camera>();
    }

    public static Bounds Box(float x, float y, float width, float height, float z)
    {
        return new Bounds(new Vector3(x + width / 2, y + height / 2, z), new Vector3(width, height, 1f));
    }

    public static GameObject Object3D(string name, Bounds bounds)
    {
        var gameObject = new GameObject(name);
        gameObject.AddComponent<Collider>().bounds = bounds;
        return gameObject;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineHost.Step(0.05f);
        }
    }

    public static void Click(Vector3 press, Vector3 release)
    {
        EngineHost.SetMouse(press, true, false);
        Frames(1);
        EngineHost.SetMouse(release, false, true);
        Frames(1);
    }
}
