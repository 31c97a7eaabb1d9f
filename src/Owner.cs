/*
 * Stores a team id and answers friend and foe questions by asking TeamManager for the disposition
 * from this team toward another. Save and load carry only that id through OwnerData.
 */
using UnityEngine;

public class Owner : MonoBehaviour, IPersistentComponent {

    [SerializeField] public TeamId teamId;
    public Team Team {
        get {
            return TeamManager.GetTeam(teamId);
        }
    }

    /// Returns a [-100, 100] value indicating how friendly a team is with me
    public float Disposition (Owner other) {
        // A missing owner counts as neutral.
        if (other == null) {
            return 0;
        }
        return TeamManager.GetDisposition(teamId, other.teamId);
    }

    /// Returns true if this team is aggressive enough with me to be considered hostile
    public bool IsEnemy (TeamId otherTeam) {
        // Only a strictly negative disposition is hostile; 0 is not an enemy.
        if (TeamManager.GetDisposition(teamId, otherTeam) < 0f) {
            return true;
        }
        return false;
    }
    public bool IsEnemy (Owner other) {
        if (other == null) {
            return false;
        }
        if (TeamManager.GetDisposition(teamId, other.teamId) < 0f) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Needs a strictly positive disposition, so a neutral 0 is not a friend in this overload.
    /// </summary>
    public bool IsFriend (Owner other) {
        if (other == null) {
            return false;
        }
        if (TeamManager.GetDisposition(teamId, other.teamId) > 0f) {
            return true;
        }
        return false;
    }
    public bool IsFriend (TeamId otherTeam) {
        // Here 0 counts as friendly, so every non-enemy team id passes.
        if (TeamManager.GetDisposition(teamId, otherTeam) >= 0f) {
            return true;
        }
        return false;
    }

    public object GetSaveData () {
        return new OwnerData() {
            teamId = teamId
        };
    }

    public void LoadFromData (object data) {
        // Any other data type is logged as an error and leaves teamId unchanged.
        if (data is OwnerData) {
            teamId = ((OwnerData)data).teamId;
        } else {
            Debug.LogError("Invalid component data");
        }
    }
    
}

/// <summary>
/// Serializable snapshot holding only the owner's team id.
/// </summary>
[System.Serializable]
public class OwnerData {
    public TeamId teamId;
}
