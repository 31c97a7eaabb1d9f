/*
 * A module that offers a fixed list of stat bonuses through IStatModifier. On the first query it
 * builds the stat list and a lookup table from statValues. Bonuses flagged damageEfficacy are
 * multiplied by the module's efficacy and rounded.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ModuleStat
{
  public Stat stat;
  public int value;
  public bool damageEfficacy = true;
}

public class StatModule : ShipModule, IStatModifier
{
  public List<ModuleStat> statValues;

  bool initialized = false;

  List<Stat> _modifies;
  Dictionary<Stat, ModuleStat> statLookup;

  public int GetModifier (Stat stat)
  {
    if (!initialized) {
      Init ();
    }

    if (statLookup.ContainsKey (stat)) {
      ModuleStat moduleStat = statLookup [stat];
      if (moduleStat.damageEfficacy) {
        // Example: a value of 10 at efficacy 0.75 gives 7.5, which Mathf.Round rounds to 8. At
        // efficacy 0.5 it gives 5.
        return (int)Mathf.Round (moduleStat.value * Efficacy);
      } else {
        return moduleStat.value;
      }
    }
    return 0;
  }

  public int GetModifier (Stat stat, Vector3 coordinates)
  {
    // The position-based overload gives no bonus anywhere.
    return 0;
  }

  public List<Stat> GetModifies ()
  {
    if (!initialized) {
      Init ();
    }

    return _modifies;
  }

  void Init ()
  {
    _modifies = new List<Stat> ();
    statLookup = new Dictionary<Stat, ModuleStat> ();
    // If a stat appears twice, it is listed twice in _modifies, while the lookup keeps only the
    // last entry.
    foreach (ModuleStat moduleStat in statValues) {
      _modifies.Add (moduleStat.stat);
      statLookup [moduleStat.stat] = moduleStat;
    }
    initialized = true;
  }
}
