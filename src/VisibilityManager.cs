/*
 * Registry of Health entities that callers filter with a predicate. GetTargets skips dead entries,
 * and Update purges them from the list every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisibilityManager : Manager<VisibilityManager> {

    public delegate bool HealthTest (Health health);

    public List<Health> targetList = new List<Health>();

    public static void RegisterHealth (Health health) {
        Instance.targetList.Add(health);
    }

    // Returns a list of healthy entities tested by the given test method
    public static List<Health> GetTargets (HealthTest test) {
        // A new list is built on each call, so callers can keep or change it without touching the
        // registry.
        List<Health> targets = new List<Health>();
        foreach (Health health in Instance.targetList) {
            if (health.IsAlive && test(health)) {
                targets.Add(health);
            }
        }
        return targets;
    }

    public override void Init () {
    }

    private void Update () {
        // Registered entities are dropped as soon as they stop being alive.
        targetList.RemoveAll(item => !item.IsAlive);
    }
}
