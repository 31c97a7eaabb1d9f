/*
 * Holds a ship's integer resource counts keyed by Resource. They are seeded at Start from the
 * inspector list, read and written by key or through the Crew and Missiles shortcuts, and saved
 * and restored as a list of ResourceValue pairs.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct ResourceValue
{
  public Resource resource;
  public int value;

  public ResourceValue (Resource resource, int amount)
  {
    this.resource = resource;
    this.value = amount;
  }
}

public class ShipResources : MonoBehaviour, IPersistentComponent, ISaveable <object>
{
  public List <ResourceValue> startingResources;
  /// <summary>
  /// Keys are unique; if startingResources lists a resource twice, the later entry wins.
  /// </summary>
  Dictionary <Resource, int> resources = new Dictionary<Resource, int> ();

  void Start ()
  {
    if (startingResources != null) {
      foreach (ResourceValue pair in startingResources) {
        resources [pair.resource] = pair.value;
      }
    }
  }

  public int Crew {
    get {
      return GetCurrent (Resource.CREW);
    }
    set {
      resources [Resource.CREW] = value;
    }
  }

  public int Missiles {
    get {
      return GetCurrent (Resource.MISSILES);
    }
    set {
      resources [Resource.MISSILES] = value;
    }
  }

  /// <summary>
  /// A resource that was never set reads as 0 and is not added to the dictionary.
  /// </summary>
  public int GetCurrent (Resource resource)
  {
    int currentValue = 0;
    resources.TryGetValue (resource, out currentValue);  
    return currentValue;
  }

  public void SetCurrent (Resource resource, int amount)
  {
    resources [resource] = amount;
  }

  public object GetSaveData ()
  {
    ShipResourcesData data = new ShipResourcesData ();
    foreach (KeyValuePair<Resource, int> pair in resources) {
      data.resources.Add (new ResourceValue (pair.Key, pair.Value));
    }
    return data;
  }

  /// <summary>
  /// The data must be a ShipResourcesData, or the cast throws. Clearing first means a resource
  /// missing from the save ends up at 0 instead of keeping its old count.
  /// </summary>
  public void LoadFromData (object data)
  {
    var resourcesData = (ShipResourcesData)data;
    resources.Clear ();
    foreach (var res in resourcesData.resources) {
      resources [res.resource] = res.value;
    }
  }
}

[System.Serializable]
public class ShipResourcesData
{
  public List <ResourceValue> resources = new List<ResourceValue> ();
}
