/*
 * Scene singleton base. Instance searches the scene for T on first use and caches the first match,
 * warning unless exactly one exists, while Exists searches afresh on each call.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

using Object=UnityEngine.Object;

public abstract class Manager<T> : SerializedMonoBehaviour where T : Component
{
    /// <summary>
    /// Static per closed generic type, so each T keeps its own cache; a destroyed instance compares
    /// equal to null and triggers a new search.
    /// </summary>
    private static T _instance;

    public static bool Exists
    {
        get
        {
            var instances = FindObjectsOfType(typeof(T)) as T[];

            if (instances.Length > 0)
                return true;
            else
                return false;
        }
    }

    public virtual void Init() { }

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                var instances = (FindObjectsOfType(typeof(T)) as T[]);

                if (instances.Length != 1)
                {
                    Debug.LogWarning("Expected exactly one " + typeof(T).Name + " in scene, found " + instances.Length);
                }

                if (instances.Length > 0)
                {
                    _instance = instances[0];
                }
            }

            return _instance;
        }
    }
}
