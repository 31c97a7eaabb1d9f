/*
 * Declares shared stat types: a serializable pair of teams with a disposition value, an interface
 * for objects that list the stats they change and give an integer modifier per stat, optionally at
 * a position, and the Stat enumeration.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public struct TeamDisposition
{
    public TeamId team1;
    public TeamId team2;
    public float disposition;
}

public interface IStatModifier
{
    List<Stat> GetModifies();
    int GetModifier(Stat stat);
    int GetModifier(Stat stat, Vector3 coordinates);
}

public enum Stat
{
    ARMOR,
    ENERGY_RESERVES,
    ENERGY_PRODUCTION_100,

    PLASMA_DAMAGE,
    PLASMA_UNUSED,
    PLASMA_RANGE,

    INERTIA_DAMPING,
    THRUST_MAX,

    MISSILES_RANGE,
    MISSILES_DAMAGE,
    MISSILES_MAX,

    REPAIR_RATE_100,
    DROP_PICKUP_RANGE,
}
