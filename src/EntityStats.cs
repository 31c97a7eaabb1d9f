/*
 * Holds an object's integer stats. Start builds base values once, first from its own list, then
 * from the team manager's defaults for any stats it lacks, then from its owning team's stats,
 * which override both. Every read adds the registered modifiers of that stat to the base, either
 * plainly or with a position passed to each modifier.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EntityStats : MonoBehaviour
{
    public List<BaseStat> baseStats = new List<BaseStat>();

    /// <summary>
    /// Filled in Start, so a read before Start sees only the modifiers.
    /// </summary>
    private Dictionary<Stat, int> _baseStatValues = new Dictionary<Stat, int>();

    private Dictionary<Stat, List<IStatModifier>> statModifiers = new Dictionary<Stat, List<IStatModifier>>();

    private void Start()
    {
        foreach (var baseStat in baseStats)
        {
            _baseStatValues[baseStat.stat] = baseStat.value;
        }

        foreach (var baseStat in Manager<TeamManager>.Instance.defaultStats)
        {
            if (!_baseStatValues.ContainsKey(baseStat.stat))
            {
                _baseStatValues[baseStat.stat] = baseStat.value;
            }
        }

        var owner = GetComponent<Owner>();
        if (owner != null)
        {
            foreach (var teamStat in owner.Team.teamStats)
            {
                _baseStatValues[teamStat.stat] = teamStat.value;
            }
        }
    }

    public void AddStatModifier(IStatModifier modifier)
    {
        foreach (var modifies in modifier.GetModifies())
        {
            if (!statModifiers.ContainsKey(modifies))
            {
                statModifiers[modifies] = new List<IStatModifier>();
            }

            // A modifier is listed once per stat even if added twice, so a single
            // RemoveStatModifier call takes it out.
            if (!statModifiers[modifies].Contains(modifier))
            {
                statModifiers[modifies].Add(modifier);
            }
        }
    }

    public void RemoveStatModifier(IStatModifier modifier)
    {
        foreach (var modifies in modifier.GetModifies())
        {
            if (statModifiers.ContainsKey(modifies))
            {
                statModifiers[modifies].Remove(modifier);
                // Empty lists are dropped, so GetStatValue skips stats that have no modifiers.
                if (statModifiers[modifies].Count == 0)
                {
                    statModifiers.Remove(modifies);
                }
            }
        }
    }

    public int GetStatValue(Stat stat)
    {
        var val = 0;
        // A stat with no base leaves val at 0. Example: base 10 with modifiers +3 and -1 gives 12.
        _baseStatValues.TryGetValue(stat, out val);

        if (statModifiers.ContainsKey(stat))
        {
            foreach (var modifier in statModifiers[stat])
            {
                val += modifier.GetModifier(stat);
            }
        }

        return val;
    }

    public int GetStatValue(Stat stat, Vector3 coordinates)
    {
        var val = 0;
        _baseStatValues.TryGetValue(stat, out val);

        if (statModifiers.ContainsKey(stat))
        {
            foreach (var modifier in statModifiers[stat])
            {
                val += modifier.GetModifier(stat, coordinates);
            }
        }

        return val;
    }
}

[Serializable]
public class BaseStat
{
    public Stat stat;
    public int value;
}
