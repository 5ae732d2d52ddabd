// Stand-in for the Unity engine (UnityEngine), written for this project: objects, messages,
// coroutines, frames, scenes, PlayerPrefs and the value types that the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine;

/// <summary>The engine's side: the registered scenes, frames of game time and the screen's text.</summary>
public static class Host
{
    public const float FrameTime = 0.1f;
    internal static readonly List<GameObject> Objects = new();
    internal static readonly List<Coroutine> Routines = new();
    static readonly List<(string name, Action build)> scenes = new();
    static int loading = -1;
    static Action afterLoad;
    internal static bool building;
    internal static double time;
    internal static int frame;
    public static string SceneName { get; private set; }
    internal static IEnumerable<Component> LiveComponents => Objects.Where(o => o.live).SelectMany(o => o.components);

    /// <summary>Starts a fresh world: no objects, scenes, assets or time.</summary>
    public static void Reset()
    {
        foreach (GameObject o in Objects) o.destroyed = true;
        Objects.Clear(); Routines.Clear(); scenes.Clear(); AddressableAssets.Addressables.assets.Clear();
        loading = -1; afterLoad = null; time = 0; frame = 0; SceneName = null;
    }

    /// <summary>Registers a scene; its build index is the order of registration.</summary>
    public static void AddScene(string name, Action build) => scenes.Add((name, build));
    internal static int IndexOf(string name) => scenes.FindIndex(s => s.name == name);
    internal static void Load(int index, Action after = null) { loading = index; afterLoad = after; }

    /// <summary>An object that no scene holds, for Instantiate to copy.</summary>
    public static GameObject Prefab(string name) => new GameObject(name, true);
    public static GameObject Find(string name) => Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

    public static void Run(float seconds)
    {
        for (int i = Math.Max(1, (int)Math.Round(seconds / FrameTime)); i > 0; i--) Step();
    }

    static void Step()
    {
        frame++;
        time += FrameTime;
        if (loading >= 0) LoadPending();
        List<MonoBehaviour> live = LiveComponents.OfType<MonoBehaviour>().ToList();
        foreach (MonoBehaviour b in live.Where(b => !b.started && b.Running)) { b.started = true; b.Send("Start"); }
        foreach (MonoBehaviour b in live.Where(b => b.started && b.Running)) b.Send("Update");
        foreach (Coroutine c in Routines.ToList()) if (Routines.Contains(c) && c.Ready) c.Step();
    }

    static void LoadPending()
    {
        (string name, Action build) scene = scenes[loading];
        Action after = afterLoad;
        Load(-1);
        foreach (GameObject o in Objects.Where(o => o.transform.parent == null && !o.keep).ToList()) Object.Destroy(o);
        SceneName = scene.name;
        int first = Objects.Count;
        building = true;
        scene.build();
        building = false;
        foreach (GameObject o in Objects.Skip(first).ToList()) o.Refresh();
        after?.Invoke();
        Debug.Log("Loaded scene " + scene.name);
    }

    /// <summary>What is shown: each object active in the hierarchy, indented under its parent.</summary>
    public static string Screen()
    {
        StringBuilder text = new("Scene: " + SceneName + "\n");
        foreach (GameObject o in Objects.Where(o => o.transform.parent == null)) Show(o, "", text);
        return text.ToString();
    }

    static void Show(GameObject o, string indent, StringBuilder text)
    {
        if (!o.activeInHierarchy) return;
        text.Append(indent);
        text.AppendJoin(" ", o.components.Select(c => c.Show()).Prepend(o.name).Where(s => s != null)).Append('\n');
        foreach (Transform child in o.transform.children) Show(child.gameObject, indent + "  ", text);
    }
}

/// <summary>Base of what the engine holds; a destroyed one equals null, as in Unity.</summary>
public class Object
{
    internal bool destroyed;
    public string name { get; set; }
    internal virtual bool Dead => destroyed;

    public static bool operator ==(Object a, Object b) => a is null || a.Dead ? b is null || b.Dead : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => other is Object o && this == o;
    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// Destruction takes effect at once here, sending OnDestroy and removing the objects during the
    /// call. Unity delays the actual destruction until after the current Update loop.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject g)
        {
            g.activeSelf = false;
            g.RefreshTree();
            foreach (GameObject o in g.Tree())
            {
                foreach (Component c in o.components.Where(c => c.awoken)) c.Send("OnDestroy");
                o.destroyed = true; Host.Objects.Remove(o);
            }
            g.transform.parent?.children.Remove(g.transform);
        }
        else if (obj is Component c)
        {
            if (c.gameObject.live) c.Live(false);
            if (c.awoken) c.Send("OnDestroy");
            c.gameObject.components.Remove(c);
            c.destroyed = true;
        }
    }

    /// <summary>
    /// The cast means that passing a component throws here, whereas Unity accepts a component and
    /// keeps its GameObject.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) => ((GameObject)target).keep = true;

    public static T FindAnyObjectByType<T>() where T : Object =>
        Host.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().FirstOrDefault();

    /// <summary>Copies a prefab's components into the scene, where they wake as any new object does.</summary>
    public static T Instantiate<T>(T original) where T : Object
    {
        // This stub copies only a GameObject, and only its own components, shallowly, leaving its
        // children behind. Unity's Instantiate also accepts a component and clones the whole
        // hierarchy, children included.
        GameObject prefab = original as GameObject;
        GameObject copy = new(prefab.name + "(Clone)", true);
        foreach (Component c in prefab.components.Skip(1))
        {
            Component part = (Component)c.MemberwiseClone();
            part.gameObject = copy;
            copy.components.Add(part);
        }
        copy.asset = false;
        Host.Objects.Add(copy);
        copy.Refresh();
        return copy as T;
    }
}

/// <summary>An object of the scene, or a prefab that no scene holds, with its components.</summary>
public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    internal bool live, keep, asset;
    public Transform transform { get; }
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => !destroyed && !asset && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name) : this(name, false) { }

    internal GameObject(string name, bool asset)
    {
        this.name = name;
        this.asset = asset;
        transform = new Transform { gameObject = this };
        components.Add(transform);
        if (asset) return;
        Host.Objects.Add(this);
        Refresh();
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T c = new T { gameObject = this };
        components.Add(c);
        if (live) c.Live(true);
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public void SetActive(bool value)
    {
        activeSelf = value;
        RefreshTree();
    }

    internal List<GameObject> Tree() => transform.children.SelectMany(t => t.gameObject.Tree()).Prepend(this).ToList();

    internal void RefreshTree()
    {
        Refresh();
        foreach (Transform child in transform.children.ToList()) child.gameObject.RefreshTree();
    }

    /// <summary>Sends Awake and OnEnable, or OnDisable, when activeInHierarchy has changed.</summary>
    internal void Refresh()
    {
        bool now = activeInHierarchy;
        if (Host.building || now == live) return;
        live = now;
        foreach (Component c in components.ToList())
        {
            if (destroyed) return;
            c.Live(now);
        }
    }
}

/// <summary>A part of a GameObject; its messages are found by name, private or public.</summary>
public class Component : Object
{
    internal bool awoken;
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    internal override bool Dead => destroyed || gameObject.destroyed;
    internal virtual bool On => true;
    internal virtual string Show() => null;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal void Live(bool on)
    {
        if (on && !awoken) { awoken = true; Send("Awake"); }
        if (awoken && On && !Dead) Send(on ? "OnEnable" : "OnDisable");
        if (!on) Host.Routines.RemoveAll(r => ReferenceEquals(r.owner, this));
    }

    internal void Send(string message)
    {
        MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
        try { method?.Invoke(this, null); }
        catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
    }
}

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    public Transform parent { get; private set; }
    public Vector3 localPosition { get; set; }

    public void SetParent(Transform newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        gameObject.RefreshTree();
    }
}

public class Behaviour : Component
{
    bool isEnabled = true;
    internal override bool On => isEnabled;

    public bool enabled
    {
        get => isEnabled;
        set
        {
            if (isEnabled == value) return;
            isEnabled = value;
            if (gameObject.live && awoken) Send(value ? "OnEnable" : "OnDisable");
        }
    }
}

public class MonoBehaviour : Behaviour
{
    internal bool started;
    internal bool Running => enabled && gameObject.live && !Dead;

    /// <summary>Runs the routine to its first yield at once; the frames resume it.</summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        Coroutine c = new() { owner = this, routine = routine };
        Host.Routines.Add(c);
        c.Step();
        return c;
    }

    public void StopCoroutine(Coroutine routine) => Host.Routines.Remove(routine);
}

public sealed class Coroutine
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    object waitingFor;
    int frame;

    /// <summary>Null waits a frame, WaitForSeconds game time, WaitUntil its check; a sent request is done.</summary>
    internal bool Ready => Host.frame > frame && (waitingFor is WaitForSeconds w ? Host.time >= w.until - 1e-4
        : !(waitingFor is WaitUntil u) || u.predicate());

    internal void Step()
    {
        bool more;
        try { more = routine.MoveNext(); }
        catch (Exception e) { Debug.LogError(e); more = false; }
        if (!more) { Host.Routines.Remove(this); return; }
        waitingFor = routine.Current;
        frame = Host.frame;
    }
}

public sealed class WaitForSeconds
{
    internal readonly double until;
    public WaitForSeconds(float seconds) => until = Host.time + seconds;
}

public sealed class WaitUntil
{
    internal readonly Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
}

public class ScriptableObject : Object { }
public class Sprite : Object { }

/// <summary>A texture; the stand-in keeps no pixels.</summary>
public class Texture2D : Object
{
    public Texture2D(int width, int height) { }
    /// <summary>
    /// This stub counts any non-empty data as loaded and leaves the size unchanged. Unity's
    /// LoadImage returns false for data that is not a PNG or JPG image and resizes the texture to
    /// the decoded image.
    /// </summary>
    public bool LoadImage(byte[] data) => data.Length > 0;
}

public class Camera : Behaviour
{
    internal override string Show() => $"[camera {(enabled ? "on" : "off")} at {transform.localPosition}]";
}

public class AudioListener : Behaviour { }

public record struct Vector3(float x, float y, float z)
{
    public override string ToString() => $"({x}, {y}, {z})";
}

public record struct Color(float r, float g, float b, float a)
{
    public static Color white => new(1, 1, 1, 1);
    public static Color black => new(0, 0, 0, 1);
    public override string ToString() => this == white ? "white" : this == black ? "black" : $"({r}, {g}, {b}, {a})";
}

public static class Mathf
{
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    public static int RoundToInt(float f) => (int)Math.Round(f);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
}

public sealed class SerializeField : Attribute { }

public sealed class HeaderAttribute : Attribute
{
    public HeaderAttribute(string header) { }
}

/// <summary>Key=value settings in memory, read from and saved to the file that the host names.</summary>
public static class PlayerPrefs
{
    static readonly Dictionary<string, string> values = new();
    static string path;

    public static void Open(string file)
    {
        path = file;
        values.Clear();
        if (!File.Exists(file)) return;
        foreach (string line in File.ReadAllLines(file))
        {
            int at = line.IndexOf('=');
            if (at > 0) values[line[..at]] = line[(at + 1)..];
        }
    }

    public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out string value) ? value : defaultValue;
    public static void SetString(string key, string value) => values[key] = value;
    public static void DeleteKey(string key) => values.Remove(key);
    public static void Save() => File.WriteAllLines(path, values.Select(p => p.Key + "=" + p.Value));
}

public static class JsonUtility
{
    static readonly JsonSerializerOptions options = new() { IncludeFields = true };
    public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
}
