// Stand-in for Addressables: assets that the host registers under keys, loaded at once.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { Succeeded, Failed }

    public readonly struct AsyncOperationHandle<T>
    {
        public T Result { get; }
        public AsyncOperationStatus Status { get; }

        internal AsyncOperationHandle(T result, AsyncOperationStatus status) { Result = result; Status = status; }

        /// <summary>Every operation here is done when its handle is made, so a callback runs at once.</summary>
        public event Action<AsyncOperationHandle<T>> Completed { add => value(this); remove { } }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        public AssetReference(string guid) => RuntimeKey = guid;
        public object RuntimeKey { get; }
        public AsyncOperationHandle<T> LoadAssetAsync<T>() => Addressables.LoadAssetAsync<T>(RuntimeKey);
    }

    public class AssetReferenceGameObject : AssetReference
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }

    public static class Addressables
    {
        internal static readonly Dictionary<object, Object> assets = new();

        /// <summary>The host's catalogue: an asset under its key.</summary>
        public static void Register(string key, Object asset) => assets[key] = asset;

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            if (key is AssetReference reference) key = reference.RuntimeKey;
            if (assets.TryGetValue(key, out Object asset) && asset is T found) return new AsyncOperationHandle<T>(found, AsyncOperationStatus.Succeeded);
            return new AsyncOperationHandle<T>(default, AsyncOperationStatus.Failed);
        }

        /// <summary>
        /// instantiateInWorldSpace and trackHandle are ignored in this stub. In Unity,
        /// instantiateInWorldSpace chooses whether the copy keeps its world position when it is
        /// placed under the parent.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            AsyncOperationHandle<GameObject> load = LoadAssetAsync<GameObject>(key);
            if (load.Status != AsyncOperationStatus.Succeeded) return load;
            GameObject copy = Object.Instantiate(load.Result);
            if (parent != null) copy.transform.SetParent(parent);
            return new AsyncOperationHandle<GameObject>(copy, AsyncOperationStatus.Succeeded);
        }
    }
}
