using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// One shared instance of T, reached through Instance (or instance). For a component type it is the
/// live component: the one found in the scene, else a new GameObject named after the type with T
/// added. A destroyed component reads as null, as in Unity, so the next call finds or makes another.
/// For a plain class it is a new T(), made on first use.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : class
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance is Object o && o == null)
                _instance = null;
            if (_instance == null)
                _instance = typeof(Component).IsAssignableFrom(typeof(T)) ? findOrCreateComponent() : (T)Activator.CreateInstance(typeof(T), true);
            return _instance;
        }
    }

    public static T instance { get { return Instance; } }

    private static T findOrCreateComponent()
    {
        MethodInfo find = typeof(Object).GetMethod(nameof(Object.FindObjectOfType), Type.EmptyTypes).MakeGenericMethod(typeof(T));
        T found = find.Invoke(null, null) as T;
        if (found != null)
            return found;
        return new GameObject(typeof(T).Name).AddComponent(typeof(T)) as T;
    }
}
