using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Objects are reused by deactivating them, and the list never grows past maxPoolSize. When the
/// pool is full, extra instances are made outside it and are destroyed on decommission.
/// </summary>
public class ObjectPool
{
    private List<PooledObject> pooledObjects;
    private PooledObject pooledObj;
    private int maxPoolSize;
    private int initialPoolSize;
    private Transform container;

    /// <summary>
    /// shouldShrink is not stored; shrinking happens only when Shrink is called.
    /// </summary>
    public ObjectPool(PooledObject obj, int initialPoolSize, int maxPoolSize, bool shouldShrink, Transform container)
    {
        this.container = container;

        pooledObjects = new List<PooledObject>();
        for (int i = 0; i < initialPoolSize; i++)
        {
            PooledObject o = GameObject.Instantiate(
                obj, Vector3.zero, Quaternion.identity) as PooledObject;
            o.poolingContainer = container;
            o.gameObject.SetActive(false);
            o.transform.parent = container;
            pooledObjects.Add(o);
        }

        this.maxPoolSize = maxPoolSize;
        this.pooledObj = obj;
        this.initialPoolSize = initialPoolSize;
    }

    /**
	 * Get an object from the pool
	 * Creates a new one if no pooled objects are available
	 **/
    public PooledObject GetObject()
    {
        PooledObject o = null;

        // First, search for already spawned, inactive objects
        for (int i = 0; i < pooledObjects.Count; i++)
        {
            // Destroyed entries are logged and skipped, not removed, so they still count toward
            // the pool size.
            if (pooledObjects[i] == null)
            {
                Debug.LogError("Pooled object '" + pooledObj + "' was destroyed, to use object pools, it must be set inactive");
            }
            else if (pooledObjects[i].gameObject.activeSelf == false)
            {
                // Found an inactive one, enable it and return it
                pooledObjects[i].gameObject.SetActive(true);
                o = pooledObjects[i];
                o.isFromPool = true;
                o.Recommission();
                return o;
            }
        }

        // Second, if no inactive ones we found and we're under our max, create a new one
        if (maxPoolSize > pooledObjects.Count)
        {
            o = GameObject.Instantiate(
                pooledObj, Vector3.zero, Quaternion.identity) as PooledObject;
            if (container != null)
            {
                o.transform.parent = container;
                o.poolingContainer = container;
            }
            o.gameObject.SetActive(true);
            pooledObjects.Add(o);
            o.isFromPool = true;
            o.Recommission();
            return o;
        }

        o = GameObject.Instantiate(
            pooledObj, Vector3.zero, Quaternion.identity) as PooledObject;
        o.isFromPool = false;
        o.Recommission();
        return o;
    }

    /**
     * Works to remove all unused pool objects beyond initialPoolSize
     **/
    public void Shrink()
    {
        int numUnused = pooledObjects.Count - initialPoolSize;
        if(numUnused <= 0)
        {
            return;
        }

        // Go in backwards order and kill unused pools
        for(int i = pooledObjects.Count-1; i >= 0; --i)
        {
            if (!pooledObjects[i].gameObject.activeSelf)
            {
                PooledObject po = pooledObjects[i];
                pooledObjects.Remove(po); // Remove from our reference
                GameObject.Destroy(po.gameObject);
                --numUnused;
                if (numUnused < 1)
                    break;
            }
        }
    }

    public void DecommissionAll()
    {

        foreach(PooledObject po in pooledObjects)
        {
            if (po.gameObject.activeSelf)
            {
                po.Decommission();
            }
        }

    }

}
