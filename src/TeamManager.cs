/*
 * Singleton that owns the team objects and a table of how each team regards every other. Init
 * registers child Team objects and grants their starting techs. It then builds a full TeamId by
 * TeamId table, defaulting to 100 toward itself and 0 otherwise, before applying the configured
 * starting dispositions. GetTeam creates a team from the prefab on demand for ids with no child.
 * Disposition lookups need Init to have run first; layer masks are built on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TeamManager : Manager<TeamManager> {
    [SerializeField] public Color friendlyColor;
    [SerializeField] public Color enemyColor;
    [SerializeField] public List<BaseStat> defaultStats;
    [SerializeField] public List<TeamDisposition> startingDispositions;

    [SerializeField] public Team defaultTeamPrefab;

    private static LayerMask threatMask;
    public static LayerMask ThreatLayerMask {
        get {
            // A zero mask means it has not been built yet, so GetMask runs once and the result is
            // cached.
            if ((int)threatMask == 0) {
                threatMask = LayerMask.GetMask("Ship", "Obstacle", "Drone", "Missile");
            }
            return threatMask;
        }
    }

    private static LayerMask collisionMask;
    public static LayerMask CollisionLayerMask {
        get {
            if ((int)collisionMask == 0) {
                collisionMask = LayerMask.GetMask("Ship", "Obstacle");
            }
            return collisionMask;
        }
    }


    private Dictionary<TeamId, Dictionary<TeamId, float>> dispositions;
    static public void SetDisposition (TeamId team1, TeamId team2, float value) {
        // Writes both directions, so a table that starts symmetric stays symmetric after every
        // call.
        Instance.dispositions[team1][team2] = value;
        Instance.dispositions[team2][team1] = value;
    }
    public static float GetDisposition (TeamId team1, TeamId team2) {
        // Init fills an entry for every pair of defined TeamId values, so this lookup depends on
        // Init having run.
        return Instance.dispositions[team1][team2];
    }

    private Dictionary<TeamId, Team> teamLookup;

    public static Team GetTeam (TeamId teamId) {
        // An id with no child Team gets one instantiated from the prefab, parented under this
        // manager and cached, so later calls return that same object.
        if (!Instance.teamLookup.ContainsKey(teamId)) {
            // we need to build a new team
            Team newTeam = GameObject.Instantiate(Instance.defaultTeamPrefab);
            newTeam.teamId = teamId;
            newTeam.transform.parent = Instance.transform;
            newTeam.name = teamId.ToString();
            Instance.teamLookup[teamId] = newTeam;
        }
        return Instance.teamLookup[teamId];
    }

    override public void Init () {
        teamLookup = new Dictionary<TeamId, Team>();
        foreach (Transform child in transform) {
            Team team = child.GetComponent<Team>();
            if (team == null) {
                Debug.LogWarning(this + " expected child objects to have Team component");
                continue;
            }
            // Starting techs are granted even for a duplicate child, but only the first Team with
            // a given id is kept in the lookup.
            TechnologyManager.AddStartingTechs(team);
            if (teamLookup.ContainsKey(team.teamId)) {
                Debug.LogWarning("Duplicate entry for " + team.teamId);
            } else {
                teamLookup[team.teamId] = team;
            }
        }

        // Initialize dispositions
        dispositions = new Dictionary<TeamId, Dictionary<TeamId, float>>();
        // Example with three ids: a 3 by 3 table with 100 on the diagonal and 0 in the other six
        // cells.
        foreach (TeamId firstTeam in Enum.GetValues(typeof(TeamId))) {
            // For each team, we build a default dictionary listing its disposition towards other teams
            Dictionary<TeamId, float> firstTeamDisp = new Dictionary<TeamId, float> ();
            foreach (TeamId secondTeam in Enum.GetValues(typeof(TeamId))) {
                if (firstTeam == secondTeam) {
                    firstTeamDisp[secondTeam] = 100f;
                } else {
                    firstTeamDisp[secondTeam] = 0f;
                }
            }
            dispositions[firstTeam] = firstTeamDisp;
        }

        // Insert the starting dispositions onto the list
        foreach (TeamDisposition disp in startingDispositions) {
            // Each call already writes both directions of the pair.
            SetDisposition(disp.team1, disp.team2, disp.disposition);
            SetDisposition(disp.team2, disp.team1, disp.disposition);
        }

    }
}
