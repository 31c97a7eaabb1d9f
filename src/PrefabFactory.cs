/*
 * Hands out instances of registered prefabs by name, reusing pooled objects when a prefab carries
 * a PooledObject component and instantiating otherwise. Init builds the name lookup and the pools,
 * GetInstance calls it on first use, and RepoolAll returns every pooled object to its pool.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class PrefabFactory : SerializedMonoBehaviour
{
    [Tooltip("List of prefabs that this factory can produce.")]
    public List<GameObject> prefabs;

    private Dictionary<string, GameObject> lookup;
    private Dictionary<string, ObjectPool> objectPools;

    public virtual GameObject GetInstance(GameObject prefab)
    {
        return GetInstance(prefab.name);
    }

    /// <summary>
    /// Returns null for names not in prefabs; a pooled name is always served from its pool, never
    /// from Instantiate.
    /// </summary>
    public virtual GameObject GetInstance(string name)
    {
        if (lookup == null)
        {
            Init();
        }

        if (!lookup.ContainsKey(name))
        {
            return null;
        }

        if (objectPools.ContainsKey(name))
        {
            PooledObject pooled = objectPools[name].GetObject();
            return pooled.gameObject;
        }

        return Instantiate(lookup[name]);
    }

    public void Init()
    {
        lookup = new Dictionary<string, GameObject>();
        objectPools = new Dictionary<string, ObjectPool>();

        foreach (GameObject prefab in prefabs)
        {
            // Prefabs sharing a name overwrite each other here, while CreatePool warns and keeps
            // the first pool.
            lookup[prefab.name] = prefab;

            PooledObject pooled = prefab.GetComponent<PooledObject>();
            if (pooled != null)
            {
                CreatePool(pooled, pooled.startPoolSize, pooled.maxPoolSize, false);
            }
        }
    }

    public void CreatePool(PooledObject objToPool, int initialPoolSize, int maxPoolSize, bool shouldShrink)
    {
        if (objectPools.ContainsKey(objToPool.name))
        {
            Debug.LogWarning("Already created pool for " + objToPool.name);
            return;
        }
        else
        {
            // Pools are created without shrinking and are handed this factory's transform.
            ObjectPool pool = new ObjectPool(objToPool, initialPoolSize, maxPoolSize, shouldShrink, transform);
            objectPools.Add(objToPool.name, pool);
        }
    }

    public void RepoolAll()
    {
        foreach(ObjectPool pool in objectPools.Values)
        {
            pool.DecommissionAll();
        }
    }
}
