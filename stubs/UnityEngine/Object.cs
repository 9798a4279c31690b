// Stand-in for the Unity engine's object model: game objects holding components. As in the engine,
// a component's Awake runs when it is added to an active object (or when the object is activated),
// and OnDestroy runs when it is destroyed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public virtual string name { get; set; }

    /// <summary>
    /// OnDestroy runs at once here, while Unity delays destruction to the end of the frame; a
    /// destroyed object here also never compares equal to null, as it would in Unity.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject go)
            foreach (Component component in go.components.ToList())
                Destroy(component);
        else if (obj is Component component && component.gameObject.components.Remove(component))
            Call(component, "OnDestroy");
    }

    /// <summary>Calls a message method such as Awake, private or public, the way the engine does.</summary>
    internal static void Call(object target, string method)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public |
                BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (info == null) continue;
            info.Invoke(target, null);
            return;
        }
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    private readonly HashSet<Component> awake = new HashSet<Component>();

    public GameObject(string name = "GameObject")
    {
        this.name = name;
    }

    public Transform transform { get; } = new Transform();
    public bool activeSelf { get; private set; } = true;

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        if (activeSelf) Wake(component);
        return component;
    }

    public void SetActive(bool value)
    {
        activeSelf = value;
        if (value)
            foreach (Component component in components.ToList())
                Wake(component);
    }

    private void Wake(Component component)
    {
        if (awake.Add(component)) Call(component, "Awake");
    }

    public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

    public Component GetComponent(Type type) => gameObject.GetComponent(type);
}

public class MonoBehaviour : Component
{
}

public class ScriptableObject : Object
{
}

/// <summary>
/// A plain class here, not a component as in Unity.
/// </summary>
public class Transform
{
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
}
