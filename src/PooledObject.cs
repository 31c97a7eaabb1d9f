using System;
using UnityEngine;

/**
 * Reuses objects by activating and deactivating them instead of
 * instantiating and destroying them.
 *
 * Objects that came from a pool are returned to their pooling container
 * when decommissioned; all others are destroyed.
 **/
public class PooledObject : MonoBehaviour
{
    /// <summary>
    /// Set at runtime by the pool; NonSerialized keeps instantiated clones from copying the
    /// prefab's value.
    /// </summary>
    [NonSerialized]
    public Transform poolingContainer;

    [NonSerialized]
    public bool isFromPool;

    public int startPoolSize = 1;
    public int maxPoolSize = 10;

    private IPoolableComponent[] poolableComponents;

    private Vector3 normalScale;

    /// <summary>
    /// Components and scale are captured once at Awake, so poolable children added later are not
    /// recommissioned, and scale is reset to its prefab value on reuse.
    /// </summary>
    void Awake()
    {
        poolableComponents = GetComponentsInChildren<IPoolableComponent>();
        normalScale = transform.localScale;
    }

    /// <summary>
    /// Only pooled instances return to the container; extras created past the pool cap are
    /// destroyed.
    /// </summary>
    public void Decommission()
    {
        if (isFromPool)
        {
            transform.parent = poolingContainer;
            gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Recommission()
    {
        transform.localScale = normalScale;
        for (int i = 0; i < poolableComponents.Length; i++)
        {
            poolableComponents[i].Recommission();
        }
    }

}
