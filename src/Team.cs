using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-team component holding the id, stats and starting technologies. Each frame it rebuilds the
/// list of ships toward whose owner this team has a negative disposition, and it offers the same
/// hostility test as a filter for visible targets.
/// </summary>
public class Team : MonoBehaviour {
    [SerializeField] public TeamId teamId;
    [SerializeField] public List<BaseStat> teamStats;
    [SerializeField] public List<Technology> startingTechs;

    private List<Health> enemies;
    private List<Ship> enemyShips;

    private int lastEnemyFrame = 0;
    public ICollection<Health> EnemyTargets {
        get {
            if (lastEnemyFrame != Time.frameCount) {
                enemies = VisibilityManager.GetTargets(IsEnemy);
            }
            return enemies;
        }
    }

    public ICollection<Ship> EnemyShips {
        get {
            // Before the first Update there is no list yet, so a fresh empty one is returned.
            if (enemyShips == null) {
                return new List<Ship>();
            }
            return enemyShips;
        }
    }

    /// <summary>
    /// Filter passed to VisibilityManager.GetTargets: dead or ownerless entities never count as
    /// enemies.
    /// </summary>
    private bool IsEnemy (Health other) {
        if (!other.IsAlive) {
            return false;
        }
        if (other.Owner == null) {
            return false;
        }
        if (TeamManager.GetDisposition(this.teamId, other.Owner.teamId) < 0) {
            return true;
        }
        return false;
    }

    private void Update () {

        enemyShips = new List<Ship> ();
        foreach (Ship ship in GameWorld.Ships) {
            // Skips destroyed ships, which compare equal to null in Unity.
            if (ship == null) { 
                continue;
            }
            // Uses this team's view of the other team; below 0 is hostile, so neutral ships are
            // left out.
            if (TeamManager.GetDisposition(teamId, ship.Owner.teamId) < 0) {
                enemyShips.Add(ship);
            }
        }
    }

    public bool HasTech (string techId) {
        return TechnologyManager.HasTech(teamId, techId);
    }

}
