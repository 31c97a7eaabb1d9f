/*
 * Singleton that maps technology ids to Technology assets and tracks which ids each team owns.
 * Init builds the id lookup from the configured list, while the per-team sets are created on first
 * grant and store ids rather than assets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TechnologyManager : Manager<TechnologyManager> {
    [SerializeField] public List<Technology> technologies;

    private Dictionary<string, Technology> techLookup;
    /// <summary>
    /// Initialized at declaration rather than in Init, so grants made from TeamManager.Init work
    /// whatever the order of the two Inits.
    /// </summary>
    private Dictionary<TeamId, HashSet<string>> teamTechs = new Dictionary<TeamId, HashSet<string>> ();

    public override void Init () {
        techLookup = new Dictionary<string, Technology>();
        foreach (Technology tech in technologies) {
            // A repeated techId overwrites the earlier entry, so the last one in the list wins.
            techLookup[tech.techId] = tech;
        }
    }

    public static Technology GetTech (string techId) {
        Technology result = null;
        // An unknown id yields null instead of throwing.
        Instance.techLookup.TryGetValue(techId, out result);
        return result;
    }

    public static void AddTech (TeamId teamId, Technology tech) {
        // The set is created on first grant; a HashSet ignores a repeated grant.
        if (!Instance.teamTechs.ContainsKey(teamId)) {
            Instance.teamTechs[teamId] = new HashSet<string> ();
        }
        Instance.teamTechs[teamId].Add(tech.techId);
    }
    public static void AddStartingTechs (Team team) {
        if (!Instance.teamTechs.ContainsKey(team.teamId)) {
            Instance.teamTechs[team.teamId] = new HashSet<string>();
        }
        foreach (Technology tech in team.startingTechs) {
            Instance.teamTechs[team.teamId].Add(tech.techId);
        }
    }
    public static bool HasTech (TeamId teamId, Technology tech) {
        // A team that was never granted anything has no set and owns no technology.
        if (!Instance.teamTechs.ContainsKey(teamId)) {
            return false;
        }
        return Instance.teamTechs[teamId].Contains(tech.techId);
    }
    public static bool HasTech (TeamId teamId, string techId) {
        if (!Instance.teamTechs.ContainsKey(teamId)) {
            return false;
        }
        return Instance.teamTechs[teamId].Contains(techId);
    }
}
