/*
 * Persistent object that saves only the default fields, in a LocationData. Its Owner is looked up
 * on the same object and cached.
 */
using System;
using UnityEngine;

[Serializable]
public class LocationData : PersistentData
{

}

public class PersistentLocation : PersistentObject
{
    Owner _owner;

    public Owner Owner {
        get
        {
            if(_owner == null)
            {
                _owner = GetComponent<Owner>();
            }
            return _owner;
        }
    }

    public override PersistentData GetSaveData()
    {
        LocationData locationData = new LocationData();
        PopulateDefaultSave(locationData);
        return locationData;
    }
}
