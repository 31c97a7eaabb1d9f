/*
 * Gives world objects a saveable form. PopulateDefaultSave writes the id, prefab, name, local
 * transform and each IPersistentComponent's own data into a PersistentData, and LoadFromData
 * applies the same fields back. Component entries are matched to components by the type name
 * string. Sector, SuperCoordinates and EdgedarTarget are found lazily and cached. Registration is
 * one-way and can never be cleared.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class PersistentData
{
    [Tooltip("Identifier for this object, should be unique in game")]
    public string persistentId;
    public string name;
    public string prefabName;
    public List<ComponentData> componentData = new List<ComponentData>();

    public float detectionDuration;

    public float x;
    public float y;
    public float z;
    public Quaternion rotation;

}

[Serializable]
public class ComponentData
{
    public string componentType;
    /// <summary>
    /// Whatever the component's GetSaveData returned, such as an OrbitData. It is handed back
    /// unchanged to that component's LoadFromData.
    /// </summary>
    public System.Object data;
}

public abstract class PersistentObject : MonoBehaviour, ISaveable<PersistentData>
{
    [Tooltip("Every persistent object must have a unique persistent id")]
    public string persistentId;
    public string prefabName;

    public MapIcon mapIcon;

    bool _registered;
    bool destroyed;
    GameSector _sector;
    /// <summary>
    /// Built once from the sector id. Its local x and z are then overwritten on every read, so each
    /// caller gets the same shared instance.
    /// </summary>
    SuperCoordinates _superCoordinates;
    EdgedarTarget _edgedarTarget;

    // Must be overridden with Abstract Save Data
    public abstract PersistentData GetSaveData();

    public GameSector Sector
    {
        get
        {
            if (_sector == null)
            {
                _sector = GetComponentInParent<GameSector>();
            }
            return _sector;
        }
    }

    public Vector3 Position {
        get
        {
            return new Vector3(transform.position.x, 0, transform.position.z);
        }
    }

    public SuperCoordinates SuperCoordinates
    {
        get
        {
            if(this == Player.PlayerShip)
            {
                // The player ship reports GameWorld's coordinates, which follow it across sectors
                // instead of being tied to its parent sector.
                return GameWorld.PlayerCoordinates;
            }

            if (_superCoordinates == null)
            {
                if (Sector == null)
                    return null;

                _superCoordinates = SuperCoordinates.FromSectorId(Sector.SectorId);
            }

            _superCoordinates.localX = transform.localPosition.x;
            _superCoordinates.localZ = transform.localPosition.z;

            return _superCoordinates;
        }
    }

    public bool IsAlive {
        get
        {
            // The comparison with null uses Unity's equality, so an object Unity has destroyed
            // reads as not alive. Kill sets the flag for objects that are left in place.
            return this != null && gameObject != null && !destroyed;
        }
    }

    public bool IsRegistered {
        get
        {
            return _registered;
        }
        set
        {
            // Assigning false only logs an error, and the flag stays true.
            if (value == true)
                _registered = value;
            else
                Debug.LogError("Cannot unregister a PersistentObject");
        }
    }

    public EdgedarTarget EdgedarTarget
    {
        get
        {
            if(_edgedarTarget == null)
            {
                _edgedarTarget = GetComponent<EdgedarTarget>();
            }
            return _edgedarTarget;
        }
    }

    protected virtual void Start()
    {
        MapManager.RegisterPersistent(this);
    }

    public void AutoGenerateId()
    {
        // Produces name::sectorId::number, where the number is from 0 up to int.MaxValue minus
        // one. It needs a parent GameSector, and GameWorld.ValidateWorld parses the sector_ part
        // back out of this id.
        persistentId = name + "::" + Sector.SuperCoordinates.GetSectorId() + "::" + UnityEngine.Random.Range(0, int.MaxValue);
    }

    protected void PopulateDefaultSave(PersistentData data)
    {
        data.persistentId = persistentId;
        data.prefabName = prefabName;

        data.name = name;

        // Position
        data.x = transform.localPosition.x;
        // Local values are relative to the parent sector, so saved objects land in the same spot
        // when the sector is rebuilt.
        data.y = transform.localPosition.y;
        data.z = transform.localPosition.z;
        data.rotation = transform.localRotation;

        // Components
        foreach(IPersistentComponent cd in GetComponents<IPersistentComponent>())
        {
            ComponentData comp = new ComponentData();
            // The full type name is stored, and LoadFromData looks the component up by this same
            // string.
            comp.componentType = cd.GetType().ToString();
            comp.data = cd.GetSaveData();
            data.componentData.Add(comp);
        }
    }

    public virtual void LoadFromData(PersistentData data)
    {
        name = data.name;
        persistentId = data.persistentId;
        prefabName = data.prefabName;

        // Position
        transform.localPosition = new Vector3(data.x, data.y, data.z);
        transform.localRotation = data.rotation;

        // Components
        foreach (ComponentData cd in data.componentData)
        {
            // A save entry whose type is not on this object logs an error and is skipped; the
            // other entries still load.
            Component comp = GetComponent(cd.componentType);
            if(comp == null)
            {
                Debug.LogError("Save data for '" + data.persistentId + "' expected a component of type " + cd.componentType);
            }
            else
            {
                (comp as IPersistentComponent).LoadFromData(cd.data);
            }
        }
    }

    /// <summary>
    /// Only flags the object as dead. It stays in the sector and in any lookups.
    /// </summary>
    protected virtual void Kill()
    {
        // Was leaking memory when removing, just leave it in the sector and accept some garbage
        destroyed = true;
    }

    [ButtonAttribute(ButtonSizes.Small)]
    public virtual void EditorUpdate()
    {
        // Rebuilds this object from its prefab through its own save data. The replacement keeps
        // the same parent and replaces this one in GameWorld's lookup under the same id, and this
        // object is then destroyed immediately.
        var data = GetSaveData();
        var replacement = GameWorld.LoadPersistent(data);
        replacement.transform.parent = transform.parent;

        Debug.Log("Fixing " + this);
        DestroyImmediate(gameObject);
    }

}
