// Stands in for Unity (UnityEngine.dll): objects, game objects, components and behaviours. The
// scene is one list of game objects, which the stand-in's Loop steps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Imitates Unity's object model on one static list of every game object, where an object's tree is
/// found through transform ancestry and components sit in a list that starts with the Transform.
/// Behaviours get messages by reflected method name, and Wake sends Awake once to each behaviour of
/// an active object.
/// </summary>
public class Object
{
    internal bool destroyed;

    public static implicit operator bool(Object o) => o is not null && !o.destroyed;

    // Clones the whole hierarchy; fields that point inside it point at the clones.
    public static Object Instantiate(Object original)
    {
        GameObject source = original as GameObject ?? ((Component)original).gameObject;
        Dictionary<object, object> clones = new Dictionary<object, object>();
        foreach (GameObject g in source.Tree().ToList())
        {
            // The copy keeps the original's name unchanged, unlike Unity, which appends "(Clone)".
            GameObject copy = (GameObject)g.MemberwiseClone();
            copy.components = new List<Component>();
            clones[g] = copy;
            foreach (Component c in g.components)
            {
                Component k = (Component)c.MemberwiseClone();
                k.Cloned();
                clones[c] = k;
                copy.components.Add(k);
            }
            GameObject.all.Add(copy);
        }
        foreach (Component k in clones.Values.OfType<Component>())
        {
            for (Type t = k.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(k);
                    if (value != null && clones.TryGetValue(value, out object clone))
                    {
                        f.SetValue(k, clone);
                    }
                }
            }
        }
        GameObject root = (GameObject)clones[source];
        root.transform.parent = null;
        root.Wake();
        return (Object)clones[original];
    }
    /// <summary>
    /// Destruction takes effect at once in this stub, unlike Unity, which defers it to the end of
    /// the current frame.
    /// </summary>
    public static void Destroy(Object o)
    {
        if (o is Component c)
        {
            c.gameObject.components.Remove(c);
            c.Destroyed();
            return;
        }
        foreach (GameObject g in ((GameObject)o).Tree().ToList())
        {
            GameObject.all.Remove(g);
            g.destroyed = true;
            g.components.ToList().ForEach(k => k.Destroyed());
        }
    }
}

public class GameObject : Object
{
    internal static List<GameObject> all = new List<GameObject>();
    internal List<Component> components = new List<Component>();
    private bool active = true;
    public string name;
    public string tag = "Untagged";

    public GameObject(string name = "New Game Object")
    {
        this.name = name;
        components.Add(new Transform { gameObject = this });
        all.Add(this);
    }
    public Transform transform => (Transform)components[0];
    public bool activeSelf => active;
    public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public bool CompareTag(string value) => tag == value;
    /// <summary>
    /// No OnEnable or OnDisable message is sent here, unlike Unity, which sends them when
    /// activation changes.
    /// </summary>
    public void SetActive(bool value)
    {
        active = value;
        if (value)
        {
            Wake();
            return;
        }
        foreach (MonoBehaviour b in Tree().SelectMany(g => g.components).OfType<MonoBehaviour>())
        {
            b.StopCoroutines();
        }
    }
    public T AddComponent<T>() where T : Component, new()
    {
        T c = new T { gameObject = this };
        components.Add(c);
        Wake();
        return c;
    }
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T GetComponentInChildren<T>() => Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    /// <summary>
    /// A method that no behaviour has is skipped silently here, while Unity by default logs an
    /// error for a message without a receiver.
    /// </summary>
    public void SendMessage(string method) => Send(method);

    internal void Send(string method, params object[] args)
    {
        foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
        {
            b.Send(method, args);
        }
    }
    // This object first, then everything under it.
    internal IEnumerable<GameObject> Tree() => all.Where(g => g != this && g.transform.IsUnder(transform)).Prepend(this);
    // Awake, once, on the behaviours of active objects.
    internal void Wake()
    {
        foreach (MonoBehaviour b in Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
        {
            if (!b.awake)
            {
                b.awake = true;
                b.Send("Awake");
            }
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public Animation animation => GetComponent<Animation>();
    public Collider collider => GetComponent<Collider>();
    public Rigidbody rigidbody => GetComponent<Rigidbody>();

    public bool CompareTag(string value) => gameObject.CompareTag(value);
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    // Gives a fresh clone its own copies of the state that must not be shared.
    internal virtual void Cloned()
    {
    }
    internal virtual void Destroyed() => destroyed = true;
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    private static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
    private List<Repeat> invokes = new List<Repeat>();
    private List<(IEnumerator routine, float due)> routines = new List<(IEnumerator, float)>();
    internal bool awake;
    internal bool started;

    private class Repeat
    {
        public string method;
        public float due;
        public float rate;
    }

    public void InvokeRepeating(string method, float delay, float rate) =>
        invokes.Add(new Repeat { method = method, due = Time.time + delay, rate = rate });
    public void CancelInvoke() => invokes.Clear();
    public void CancelInvoke(string method) => invokes.RemoveAll(r => r.method == method);
    // Runs to the first yield now; WaitForSeconds or null (one frame) says when it goes on.
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext())
        {
            float wait = (routine.Current as WaitForSeconds)?.seconds ?? 0f;
            routines.Add((routine, Time.time + Math.Max(wait, Time.deltaTime)));
        }
    }

    internal bool live => enabled && !destroyed && gameObject.activeInHierarchy;
    internal override void Cloned()
    {
        invokes = new List<Repeat>();
        routines = new List<(IEnumerator, float)>();
        awake = false;
        started = false;
    }
    internal override void Destroyed()
    {
        base.Destroyed();
        Send("OnDestroy");
    }
    // Calls a message by name, private ones too, as Unity does.
    internal void Send(string method, params object[] args)
    {
        if (!messages.TryGetValue((GetType(), method), out MethodInfo m))
        {
            m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            messages[(GetType(), method)] = m;
        }
        m?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
    }
    internal void RunInvokes()
    {
        foreach (Repeat r in invokes.ToList())
        {
            if (r.due <= Time.time + 1e-4f && invokes.Contains(r))
            {
                r.due += r.rate;
                Send(r.method);
            }
        }
    }
    internal void RunRoutines()
    {
        foreach (var r in routines.ToList())
        {
            if (r.due <= Time.time + 1e-4f && routines.Remove(r))
            {
                StartCoroutine(r.routine);
            }
        }
    }
    internal void StopCoroutines() => routines.Clear();
}
