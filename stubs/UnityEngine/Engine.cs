// Stands in for Unity (UnityEngine.dll): time, random numbers, physics queries, the editor's
// gizmos, and Loop, the stand-in's own addition that steps frames in the engine's place.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static class Time
{
    internal static int frame;

    // The fixed step, from the very start.
    public static float deltaTime => 0.02f;
    public static float time => frame * deltaTime;
}

public static class Random
{
    private static System.Random generator = new System.Random();

    public static int seed { set => generator = new System.Random(value); }
    public static int Range(int min, int max) => max > min ? generator.Next(min, max) : min;
}

public class WaitForSeconds
{
    internal float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public static class Physics
{
    public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) =>
        Cast(ray.origin, ray.origin + ray.direction * maxDistance, out hit);
    public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit) => Cast(start, end, out hit);

    // The nearest collider of an active object along the segment.
    private static bool Cast(Vector3 start, Vector3 end, out RaycastHit hit)
    {
        hit = default;
        float nearest = float.MaxValue;
        foreach (Collider c in Colliders())
        {
            if (c.Cast(start, end, out float t, out Vector3 normal) && t < nearest)
            {
                nearest = t;
                hit = new RaycastHit { transform = c.transform, collider = c, normal = normal };
            }
        }
        return nearest < float.MaxValue;
    }
    internal static IEnumerable<Collider> Colliders() =>
        GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled);
}

// The editor's drawing, which nothing here shows.
public static class Gizmos
{
    public static Color color;

    public static void DrawLine(Vector3 from, Vector3 to)
    {
    }
}

// Not Unity's: the stand-in's own loop, which does the engine's part.
public static class Loop
{
    // Runs frames of 0.02 s: Start, FixedUpdate, the rigidbody step, Update, due invokes and due
    // coroutines.
    public static void Run(int frames)
    {
        for (int f = 0; f < frames; f++)
        {
            Time.frame++;
            List<GameObject> scene = GameObject.all.ToList();
            List<MonoBehaviour> behaviours = scene.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => b.live && !b.started))
            {
                b.started = true;
                b.Send("Start");
            }
            Each(behaviours, "FixedUpdate");
            List<(Collider, Bounds)> solids = Physics.Colliders().Where(c => !c.isTrigger).Select(c => (c, c.bounds)).ToList();
            foreach (Rigidbody r in scene.SelectMany(g => g.components).OfType<Rigidbody>().ToList())
            {
                r.Step(solids);
            }
            Each(behaviours, "Update");
            behaviours.Where(b => !b.destroyed).ToList().ForEach(b => b.RunInvokes());
            behaviours.Where(b => b.live).ToList().ForEach(b => b.RunRoutines());
        }
    }
    // Empties the scene and turns the clock back, between runs.
    public static void Clear()
    {
        GameObject.all.Clear();
        Time.frame = 0;
    }

    private static void Each(List<MonoBehaviour> behaviours, string message)
    {
        foreach (MonoBehaviour b in behaviours)
        {
            if (b.live)
            {
                b.Send(message);
            }
        }
    }
}
