/*
 * Clones a prefab under a parent and returns its single T component, logging an error and
 * returning null when the clone holds zero or several.
 */
using UnityEngine;

namespace QuaviVel.DrareMex
{
    public class PrefabCreatorForComponent<T> : ObsaRio.Pooling.IPrefabInstantiator<T> where T : Component,
        ObsaRio.Pooling.PublicInterfaces.IMonoPoolable
    {
        public T GetInstance(GameObject prefab, Transform parent)
        {
            var objects = Object.Instantiate(prefab, parent).GetComponents<T>();

            if (objects.Length == 1)
                return objects[0];

            Debug.LogError($"Prefab should only contain exactly one component of type {typeof(T).FullName}");
            return default;
        }
    }
}
