// Stand-in for the inspector add-on (its attributes and serialized behaviour base), the lens-flare
// component, and the engine's scene manager, which has no scene to load here.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedMonoBehaviour : MonoBehaviour { }

    public enum ButtonSizes { Small, Medium, Large, Gigantic }

    [AttributeUsage(AttributeTargets.All)] public class ShowInInspectorAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(ButtonSizes size) { }
    }
}

public class ProFlare : MonoBehaviour
{
    public float GlobalScale = 1f;
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public GameObject[] GetRootGameObjects() { return new GameObject[0]; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // Loads nothing and returns no operation, unlike Unity, where LoadSceneAsync loads the
            // scene and returns an AsyncOperation.
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no engine scene exists here");
        }

        public static void UnloadSceneAsync(Scene scene) { }

        internal static void Reset() { sceneLoaded = null; }
    }
}
