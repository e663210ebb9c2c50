// Stand-in for the Unity engine (UnityEngine.dll), which cannot be had here: only the members that the mod,
// the other stand-ins, the example and the tests use. Engine.Frame runs one frame the way the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>The engine's frame loop, which the host runs: stand-in only.</summary>
public static class Engine
{
    public const float FrameSeconds = 1f / 30f;

    internal static readonly List<GameObject> Objects = new List<GameObject>();
    internal static readonly List<IEnumerator> Coroutines = new List<IEnumerator>();

    /// <summary>Update of every live MonoBehaviour, then each coroutine to its next yield, then OnGUI; then time moves on.</summary>
    public static void Frame()
    {
        List<MonoBehaviour> behaviours = Objects.SelectMany(o => o.GetComponentsInChildren<MonoBehaviour>(true)).ToList();
        IEnumerator[] waiting = Coroutines.ToArray();

        foreach (MonoBehaviour behaviour in behaviours)
            Call(behaviour, "Update");

        foreach (IEnumerator routine in waiting)
        {
            if (!routine.MoveNext())
                Coroutines.Remove(routine);
        }

        GUI.labels.Clear();
        foreach (MonoBehaviour behaviour in behaviours)
            Call(behaviour, "OnGUI");

        Time.time += FrameSeconds;
    }

    /// <summary>A fresh world: no objects, no coroutines, time at zero.</summary>
    public static void Reset()
    {
        Objects.Clear();
        Coroutines.Clear();
        GUI.labels.Clear();
        Time.time = 0f;
    }

    internal static void Call(Component component, string message)
    {
        component.GetType()
            .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?
            .Invoke(component, null);
    }
}

public class Object
{
    public string name;

    /// <summary>
    /// Only null counts as false here; in Unity a destroyed object also tests false.
    /// </summary>
    public static implicit operator bool(Object exists)
    {
        return (object)exists != null;
    }
}

public class GameObject : Object
{
    private readonly List<Component> _components = new List<Component>();

    public bool activeInHierarchy = true;

    public GameObject(string name)
    {
        this.name = name;
        Engine.Objects.Add(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        _components.Add(component);
        Engine.Call(component, "Awake");
        return component;
    }

    /// <summary>
    /// Only this object's own components are returned and includeInactive is ignored; Unity also
    /// searches the children.
    /// </summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        return _components.OfType<T>().ToArray();
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    /// <summary>
    /// Looks only at this object's own components; Unity also walks up through the parents.
    /// </summary>
    public T GetComponentInParent<T>()
    {
        return gameObject.GetComponentsInChildren<T>(true).FirstOrDefault();
    }
}

public class MonoBehaviour : Component
{
    /// <summary>Runs the routine at once up to its first yield; each frame then takes it on to the next.</summary>
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext())
            Engine.Coroutines.Add(routine);
    }
}

public static class Time
{
    public static float time { get; internal set; }

    /// <summary>
    /// Every frame lasts exactly one thirtieth of a second here; in Unity deltaTime is the measured
    /// length of the last frame.
    /// </summary>
    public static float deltaTime
    {
        get { return Engine.FrameSeconds; }
    }
}

public static class Screen
{
    public static int width = 1920;
    public static int height = 1080;
}

public enum KeyCode
{
    None,
    A,
    F6,
    F12,
    LeftControl
}

public static class Mathf
{
    public const float PI = (float)Math.PI;

    public static float Min(float a, float b)
    {
        return Math.Min(a, b);
    }

    public static float Max(float a, float b)
    {
        return Math.Max(a, b);
    }

    public static float Exp(float power)
    {
        return (float)Math.Exp(power);
    }

    public static float Sin(float f)
    {
        return (float)Math.Sin(f);
    }

    public static float Pow(float f, float p)
    {
        return (float)Math.Pow(f, p);
    }

    public static float Clamp01(float value)
    {
        return Math.Max(0f, Math.Min(1f, value));
    }

    public static int CeilToInt(float f)
    {
        return (int)Math.Ceiling(f);
    }

    public static float PingPong(float t, float length)
    {
        float repeated = t - (float)Math.Floor(t / (length * 2f)) * length * 2f;
        return length - Math.Abs(repeated - length);
    }
}

public class AudioClip : Object
{
    public delegate void PCMReaderCallback(float[] data);

    private float[] _data = new float[0];

    public int samples
    {
        get { return _data.Length; }
    }

    public int frequency { get; private set; }

    /// <summary>A clip that does not stream: the reader fills all of its samples at once.</summary>
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream,
        PCMReaderCallback pcmreadercallback)
    {
        var clip = new AudioClip { name = name, frequency = frequency, _data = new float[lengthSamples * channels] };
        pcmreadercallback(clip._data);
        return clip;
    }

    public bool GetData(float[] data, int offsetSamples)
    {
        Array.Copy(_data, offsetSamples, data, 0, Math.Min(data.Length, _data.Length - offsetSamples));
        return true;
    }
}

public class AudioSource : Component
{
    public bool playOnAwake = true;
    public float spatialBlend;

    /// <summary>What this source played, in order: stand-in only.</summary>
    public readonly List<(AudioClip clip, float volume)> played = new List<(AudioClip clip, float volume)>();

    public void PlayOneShot(AudioClip clip, float volumeScale)
    {
        played.Add((clip, volumeScale));
        System.Console.WriteLine($"[Sound] {clip.name} at volume {volumeScale}");
    }
}

public static class GUI
{
    public static Color color = Color.white;
    public static GUISkin skin = new GUISkin();

    /// <summary>The labels drawn in this frame's OnGUI: stand-in only.</summary>
    public static readonly List<(string text, Rect position, Color color)> labels =
        new List<(string text, Rect position, Color color)>();

    /// <summary>
    /// Nothing is drawn and the style is ignored; Unity renders the text with that style.
    /// </summary>
    public static void Label(Rect position, string text, GUIStyle style)
    {
        labels.Add((text, position, color));
    }
}

public class GUISkin
{
    public GUIStyle label = new GUIStyle();
}

public class GUIStyle
{
    public TextAnchor alignment;
    public FontStyle fontStyle;
    public int fontSize;

    public GUIStyle()
    {
    }

    public GUIStyle(GUIStyle other)
    {
        alignment = other.alignment;
        fontStyle = other.fontStyle;
        fontSize = other.fontSize;
    }
}

public enum TextAnchor
{
    UpperRight
}

public enum FontStyle
{
    Bold
}

public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b) : this(r, g, b, 1f)
    {
    }

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static Color white
    {
        get { return new Color(1f, 1f, 1f); }
    }
}

public struct Vector2
{
    public float x;
    public float y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
}

public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }
}

public struct Rect
{
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }
}

public class RectTransform : Component
{
    public Vector3 position;
}

public class Camera : Component
{
}

public enum RenderMode
{
    ScreenSpaceOverlay
}

public class Canvas : Component
{
    public RenderMode renderMode;
    public Camera worldCamera;
}

public static class RectTransformUtility
{
    /// <summary>The screen has the world's units here, as on an overlay canvas.</summary>
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
    {
        return new Vector2(worldPoint.x, worldPoint.y);
    }
}
