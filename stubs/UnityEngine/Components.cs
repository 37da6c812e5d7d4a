// Stands in for Unity (UnityEngine.dll): the built-in components that the game's scripts use.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

// A real hierarchy: children move, turn and scale with their parent.
public class Transform : Component, IEnumerable
{
    private Transform parentTransform;
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    // Setting the parent keeps the world position and rotation.
    public Transform parent
    {
        get => parentTransform;
        set
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parentTransform = value;
            position = p;
            rotation = r;
        }
    }
    public Transform root => parentTransform == null ? this : parentTransform.root;
    public Vector3 position
    {
        get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
        set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
        set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 up => rotation * Vector3.up;

    public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 v = localRotation * Vector3.Scale(localScale, p) + localPosition;
        return parentTransform == null ? v : parentTransform.TransformPoint(v);
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        if (parentTransform != null)
        {
            p = parentTransform.InverseTransformPoint(p);
        }
        Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
        return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
    }
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    // The children, as Unity's foreach over a transform gives them.
    public IEnumerator GetEnumerator() => GameObject.all.Where(g => g.transform.parentTransform == this).Select(g => g.transform).ToList().GetEnumerator();

    internal bool IsUnder(Transform t) => this == t || (parentTransform != null && parentTransform.IsUnder(t));
}

// A box collider.
public class Collider : Component
{
    public Vector3 center;
    public Vector3 size = Vector3.one;
    public bool isTrigger;
    public bool enabled = true;

    // The world box around the turned, scaled box.
    public Bounds bounds
    {
        get
        {
            Vector3 min = Vector3.one * float.MaxValue;
            Vector3 max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
                Vector3 p = transform.TransformPoint(center + Vector3.Scale(size, corner));
                min = System.Numerics.Vector3.Min(min, p);
                max = System.Numerics.Vector3.Max(max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    // Where the segment enters the box, as a fraction of it; a start inside the box is no hit.
    internal bool Cast(Vector3 start, Vector3 end, out float enter, out Vector3 normal)
    {
        Vector3 a = transform.InverseTransformPoint(start) - center;
        Vector3 b = transform.InverseTransformPoint(end) - center;
        Vector3 half = size * 0.5f;
        float exit = 1f;
        bool inside = true;
        enter = 0f;
        normal = Vector3.zero;
        for (int i = 0; i < 3; i++)
        {
            float d = b[i] - a[i];
            inside &= System.Math.Abs(a[i]) <= half[i];
            if (System.Math.Abs(d) < 1e-9f)
            {
                if (System.Math.Abs(a[i]) > half[i])
                {
                    return false;
                }
                continue;
            }
            float t1 = (-half[i] - a[i]) / d;
            float t2 = (half[i] - a[i]) / d;
            if (System.Math.Min(t1, t2) > enter)
            {
                enter = System.Math.Min(t1, t2);
                normal = Vector3.zero;
                normal[i] = d > 0 ? -1f : 1f;
            }
            exit = System.Math.Min(exit, System.Math.Max(t1, t2));
        }
        normal = transform.rotation * normal;
        return !inside && enter <= exit;
    }
}

// Unity's flag values; freezing position on X, Y and Z is 2, 4 and 8.
[System.Flags]
public enum RigidbodyConstraints
{
    /// <summary>
    /// Only these two members are named, unlike Unity's enum, which also names None, each
    /// single-axis freeze and FreezePosition.
    /// </summary>
    FreezeRotation = 112,
    FreezeAll = 126
}

public class Rigidbody : Component
{
    public Vector3 velocity;
    public RigidbodyConstraints constraints;
    private HashSet<Collider> touching = new HashSet<Collider>();

    internal override void Cloned() => touching = new HashSet<Collider>();
    // One fixed step: friction with what it touches (Unity's default, 0.6 under 9.81 gravity) slows
    // it; it moves by velocity on the free axes, stopping at the face of a solid box it would newly
    // enter; then the contact messages.
    internal void Step(List<(Collider collider, Bounds box)> solids)
    {
        // No gravity is added to the velocity in this step, unlike Unity, where a rigidbody falls
        // under gravity by default; only friction and blocking faces change the velocity here.
        Collider own = collider;
        if (!gameObject.activeInHierarchy || own == null)
        {
            return;
        }
        if (touching.Count > 0)
        {
            Vector3 slide = new Vector3(velocity.x, 0f, velocity.z);
            velocity -= slide.normalized * System.Math.Min(slide.magnitude, 0.6f * 9.81f * Time.deltaTime);
        }
        Bounds box = own.bounds;
        for (int i = 0; i < 3; i++)
        {
            float d = velocity[i] * Time.deltaTime;
            if (((int)constraints & (2 << i)) != 0 || d == 0f)
            {
                continue;
            }
            Bounds moved = box;
            moved.center[i] += d;
            foreach (var s in solids)
            {
                if (s.collider != own && moved.Overlaps(s.box, -1e-4f) && !box.Overlaps(s.box, -1e-4f))
                {
                    d = d > 0 ? System.Math.Min(d, s.box.center[i] - s.box.extents[i] - box.center[i] - box.extents[i])
                        : System.Math.Max(d, s.box.center[i] + s.box.extents[i] - box.center[i] + box.extents[i]);
                    velocity[i] = 0f;
                }
            }
            Vector3 p = transform.position;
            p[i] += d;
            transform.position = p;
            box.center[i] += d;
        }
        HashSet<Collider> now = solids.Where(s => s.collider != own && box.Overlaps(s.box, 1e-4f)).Select(s => s.collider).ToHashSet();
        List<Collider> entered = now.Except(touching).ToList();
        List<Collider> left = touching.Except(now).ToList();
        touching = now;
        // Only this rigidbody's own object gets the messages, and no OnCollisionStay is ever sent.
        // Unity also sends them to the other collider's object and sends Stay on each step of
        // contact.
        entered.ForEach(c => gameObject.Send("OnCollisionEnter", new Collision(c)));
        left.ForEach(c => gameObject.Send("OnCollisionExit", new Collision(c)));
    }
}

public class Collision
{
    public Collider collider;

    internal Collision(Collider collider) => this.collider = collider;
    public GameObject gameObject => collider.gameObject;
}

// With no camera here, a renderer counts as seen while it is on.
public class Renderer : Component
{
    private bool shown = true;

    public bool enabled
    {
        get => shown;
        set
        {
            bool hidden = shown && !value && gameObject.activeInHierarchy;
            shown = value;
            if (hidden)
            {
                gameObject.SendMessage("OnBecameInvisible");
            }
        }
    }
}

public class Animation : Behaviour
{
    private Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
    private string playing;

    public AnimationState this[string name] => states.GetValueOrDefault(name ?? "");
    public void AddClip(AnimationClip clip, string name) => states[name] = new AnimationState { clip = clip };
    public void CrossFade(string name)
    {
        if (states.ContainsKey(name ?? ""))
        {
            playing = name;
        }
    }
    /// <summary>
    /// Here a clip counts as playing until the next CrossFade, however long ago it began, and
    /// CrossFade switches at once. In Unity, a clip with the default wrap mode stops at its end,
    /// and a cross-fade blends over time.
    /// </summary>
    public bool IsPlaying(string name) => playing == name;
    public AnimationClip GetClip(string name) => this[name]?.clip;

    internal override void Cloned() => states = states.ToDictionary(s => s.Key, s => s.Value.Copy());
}

public class AnimationState
{
    public float speed = 1f;
    public AnimationClip clip;

    internal AnimationState Copy() => (AnimationState)MemberwiseClone();
}

// A clip's length is all there is of it here; a scene sets it.
public class AnimationClip : Object
{
    public float length;
}

public class AudioSource : Behaviour
{
    public bool isPlaying { get; private set; }

    /// <summary>
    /// Here isPlaying turns true even with no clip and never turns false again; Unity's turns false
    /// when the clip ends.
    /// </summary>
    public void Play() => isPlaying = true;
}
