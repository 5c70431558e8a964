// Stand-in for the Unity engine: objects, components and asset loading as the plug-in uses them, and no rendering.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Unity also counts a destroyed object as false; here only null is false.
        /// </summary>
        public static implicit operator bool(Object obj) => obj is not null;

        // Unity's messages, such as Start and Awake, reach non-public methods too
        internal void SendMessage(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }
    public class Renderer : Component { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();

        /// <summary>
        /// Unity also detaches the transform from its old parent; here it is only added to the new
        /// parent's children.
        /// </summary>
        public void SetParent(Transform parent) => parent.children.Add(this);
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            // Unity runs Awake here and defers Start until before the next frame; this stub sends
            // Start at once.
            component.SendMessage("Start");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>()
            .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
            .ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            instance.SendMessage("Awake");
            return instance;
        }
    }

    public class Shader : Object { }
    public class Sprite : Object { }
    public class Mesh : Object { }

    public class Material : Object
    {
        public Shader shader;
    }

    // Here a bundle is text: the paths of its assets, one a line
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            foreach (var path in new StreamReader(stream).ReadToEnd().Split('\n'))
            {
                bundle.assets[path] = null;
            }
            return bundle;
        }

        // Like Unity, gives the same object for a path each time
        public T LoadAsset<T>(string path) where T : Object, new() =>
            assets.TryGetValue(path, out var asset) ? (T)(assets[path] = asset ?? new T { name = path }) : null;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.AddressableAssets
{
    // Every key names one of the game's assets here
    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object, new() =>
            new AsyncOperationHandle<T>(new T { name = key.ToString() });
    }

    public readonly record struct AsyncOperationHandle<T>(T Result)
    {
        public T WaitForCompletion() => Result;
    }
}
