/*
 * Chooses prefabs from an inspector list, either by name or at random in proportion to each
 * entry's weight via WeightedSelector. Initialize builds both tables in Awake, and every accessor
 * builds them first if it is called before Awake has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PrefabSelection
{
    public GameObject prefab;
    public int weight;
}

public class PrefabSelector : MonoBehaviour
{
    public List<PrefabSelection> selections;

    private Dictionary<string, GameObject> lookup;
    private WeightedSelector<GameObject> selector;

    void Awake()
    {
        Initialize();
    }
    
    public void Initialize()
    {
        selector = new WeightedSelector<GameObject>();
        lookup = new Dictionary<string, GameObject>();
        
        foreach (PrefabSelection selection in selections)
        {
            // Assigning through the indexer replaces any earlier weight, so a prefab listed twice
            // keeps only its last weight.
            selector[selection.prefab] = selection.weight;
            lookup[selection.prefab.name] = selection.prefab;
        }
    }

    public GameObject GetPrefab(string name)
    {
        if (lookup == null)
        {
            Initialize();
        }

        if (lookup.ContainsKey(name))
        {
            return lookup[name];
        }
        return null;
    }

    public GameObject RandomPrefab()
    {
        if (lookup == null)
        {
            Initialize();
        }

        return selector.ChooseElement();
    }

    /// <summary>
    /// Takes the random value from the caller's System.Random, so a seeded generator repeats the
    /// same choices.
    /// </summary>
    public GameObject RandomPrefab(System.Random rand)
    {
        if (lookup == null)
        {
            Initialize();
        }

        return selector.ChooseElement(rand.NextDouble());
    }
}
