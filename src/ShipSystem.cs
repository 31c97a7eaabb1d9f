/*
 * Base for a ship system of one module type. RefreshModules rebuilds the list, keeping only the
 * modules of type T, and HasModules and ModuleCount read that list. The Ship is looked up on the
 * same object on first access and then cached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class ShipSystem<T> : MonoBehaviour where T : ShipModule
{
    private Ship _ship;

    protected List<T> modules = new List<T>();

    public Ship Ship
    {
        get
        {
            if (_ship == null)
            {
                _ship = GetComponent<Ship>();
            }
            return _ship;
        }
    }

    public bool HasModules
    {
        get
        {
            return modules.Count > 0;
        }
    }

    public int ModuleCount
    {
        get
        {
            return modules.Count;
        }
    }

    public virtual void RefreshModules(ICollection<ShipModule> moduleValues)
    {
        modules.Clear();
        foreach (var value in moduleValues)
        {
            if (value is T)
            {
                modules.Add((T)value);
            }
        }
    }
}
