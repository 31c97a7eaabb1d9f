using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each AI ship picks a command, refreshes nearby targets and checks collisions on throttled
/// background tasks, while homesickness grows whenever it is away from its current waypoint.
/// </summary>
public class ShipAI : MonoBehaviour, IPersistentComponent {

    public const float COLLISION_LOOK_AHEAD = 3f; // second
    public const float INTERCEPT_EASE_TIME = 5f; // second
    
    [SerializeField] public List<PersistentObject> startingWaypoints;
    [SerializeField] public VectorVisualizer avoidVis;
    [SerializeField] public VectorVisualizer interceptVis;
    [SerializeField] public bool visualizeVectors;

    /// <summary>
    /// Not read anywhere in this class; it is stored in save data.
    /// </summary>
    public float homebias = 1f;  // positive homebias pulls from waypoints, negative pushes

    public float homeDistance = 30; // distance from home to be considered "there"
    public float threatDistance = 250; // distance to detect threats
    public float aggression = 1f; // multiplies the value of choosing to attack

    public float attackDistanceIdeal = 50; // ideal distance to fight
    public float attackDistanceMin = 30; // minimum distance to fight

    public float turretTrainingRate = 0.1f; // Rate at which ship can rotate turrets to face targets, in degrees per second
    public float missileFireArcDegrees = 33; // the arc in which missiles can be fired
    public int missileWaveSize = 1; // Number of missiles to fire per "wave"
    public float missileWaveDelay = 8; // Delay between missile waves

    [System.NonSerialized] public float fighterWaveTimer = 99;
    public float fighterWaveDelay = 5; // Delay between fighter waves
    public float fighterMaxRange = 100f; // Max allowable range from the ship before recall

    public float engineTopSpeed = 10; // Engine top speed

    public float fleeDamageRatio = 0.15f; // At this damage ratio, ship flees
    public float fleeSafeDistance = 200; // Ship must be beyond this distance to be considered "fled" and repair

    [System.NonSerialized] public Vector3 start;

    private List<string> waypoints;
    private PersistentObject currentWaypoint;
    private Ship _ship;
    private AICommand currentCommand;
    private bool commandPending;

    /// <summary>
    /// Seconds spent farther than homeDistance from HomePosition; reset to zero on arrival.
    /// </summary>
    private float _homesickness;
    public float Homesickness { get { return _homesickness; } }

    /// <summary>
    /// Falls back to the spawn position flattened to y = 0 when there is no current waypoint.
    /// </summary>
    public Vector3 HomePosition {
        get {
            if (currentWaypoint != null) {
                return currentWaypoint.Position;
            }
            return start;
        }
    }

    private bool threatCheckPending;
    private List<Health> nearbyTargets = new List<Health>();
    public ICollection<Health> NearbyTargets { get { return nearbyTargets; } }

    public Ship Ship {
        get {
            if (_ship == null) {
                _ship = GetComponent<Ship>();
            }
            return _ship;
        }
    }

    public bool IsMobile { get { return Ship.Engines.HasModules; } }

    public Team Team { get { return Ship.Owner.Team; } }

    private bool collisionCheckPending;
    private Rigidbody _collisionThreat;
    public Rigidbody CollisionThreat { get { return _collisionThreat; } }

    public float _collisionThreatValue;
    public float CollisionThreatValue { get { return _collisionThreatValue; } }

    /// <summary>
    /// Shared by target and collision scans; with 512 slots, hits beyond that count are silently
    /// dropped by OverlapSphereNonAlloc.
    /// </summary>
    private Collider[] colliderBuffer = new Collider[512];

    /// <summary>
    /// Advances to the next waypoint whose id still resolves, wrapping around the list; ids that no
    /// longer resolve are skipped.
    /// </summary>
    public void NextWaypoint () {
        if (waypoints == null) {
            return;
        }
        if (waypoints.Count < 1) {
            return;
        }
        else if (waypoints.Count == 1) {
            currentWaypoint = GameWorld.GetPersistent(waypoints[0]);
            return;
        }
        // With no current waypoint, the first id that resolves is taken rather than the next one.
        if (currentWaypoint == null) {
            PersistentObject candidate = null;
            for (int i = 0; i < waypoints.Count; i++) {
                candidate = GameWorld.GetPersistent(waypoints[i]);
                if (candidate != null) {
                    currentWaypoint = candidate;
                    return;
                }
            }
        } else {
            int i = waypoints.IndexOf(currentWaypoint.persistentId);
            if (i < 0) {
                // A current waypoint whose id was removed from the list is treated as a broken
                // state.
                throw new System.Exception("Current waypoint id not in waypoint list");
            }
            // Scans at most once around the list; if no other id resolves, the current waypoint is
            // kept.
            int firstIndex = i;
            i++;
            while (i != firstIndex) {
                if (i >= waypoints.Count) {
                    i = 0;
                }
                PersistentObject nextPO = GameWorld.GetPersistent(waypoints[i]);
                if (nextPO != null) {
                    currentWaypoint = nextPO;
                    return;
                }
                i++;
            }
        }
    }

    /// <summary>
    /// Waypoints are stored as persistent ids, not references, so they survive saving and
    /// reloading.
    /// </summary>
    private void Awake () {
        start = transform.position;
        start.y = 0;
        waypoints = new List<string>();
        foreach (PersistentObject po in startingWaypoints) {
            if (po != null) {
                waypoints.Add(po.persistentId);
            }
        }

        if (interceptVis != null) {
            interceptVis.gameObject.SetActive(visualizeVectors);
        }

        if (avoidVis != null) {
            avoidVis.gameObject.SetActive(visualizeVectors);
        }
    }

    /// <summary>
    /// The pending flags ensure only one task of each kind is queued at a time; each task clears
    /// its own flag when it runs.
    /// </summary>
    private void Update () {

        // Get a new command if we need one
        if (!commandPending && currentCommand == null) {
            GameTaskManager.AddTask(ChooseCommand, 0.1f, 3f);
            commandPending = true;
        }

        // check for threats when allowed
        if (!threatCheckPending) {
            GameTaskManager.AddTask(UpdateTargets, 0.33f, 1f);
            threatCheckPending = true;
        }

        // check for collisions when allowed
        if (!collisionCheckPending && IsMobile) {
            GameTaskManager.AddTask(UpdateCollisionThreats, 0.1f, 0.5f);
            collisionCheckPending = true;
        }

        // Update the current command
        if (currentCommand != null) {
            currentCommand.UpdateCommand();
            if (currentCommand.IsComplete) {
                currentCommand = null;
            }
        }

        // Update homesickness
        if (Vector3.Distance(Ship.Position, HomePosition) > homeDistance) {
            _homesickness += Time.deltaTime;
        } else {
            _homesickness = 0;
            NextWaypoint();
        }
    }

    /// Scores each command candidate and picks the one with the best score
    /// Runs on a task so that the potential command calculation can be distributed across frames
    private IEnumerable ChooseCommand () {
        // The task can run after the component was destroyed; Unity's overloaded null check
        // catches that.
        if (this == null || gameObject == null) {
            yield break;
        }

        // Consolidate a list of potential commands
        List<AICommand> commandCandidates = new List<AICommand> ();
        // always include the home command
        commandCandidates.Add(new HomeCommand(this));
        foreach (Ship enemy in Team.EnemyShips) {
            commandCandidates.Add(new AttackCommand (this, enemy));
        }

        // Pick the one with the highest score
        float bestVal = -999;
        AICommand best = null;
        foreach (AICommand command in commandCandidates) {
            float commandVal = command.CommandValue;
            if (commandVal > bestVal) {
                best = command;
                bestVal = commandVal;
            }
        }

        if (best != null) {
            currentCommand = best;
        }

        commandPending = false;
        yield return null;
    }

    /// Updates the list of nearby targets. This is a separate function for optimization.
    private IEnumerable UpdateTargets () {
        if (this == null || gameObject == null) {
            yield break;
        }

        nearbyTargets.Clear();
        int rayHits = Physics.OverlapSphereNonAlloc(transform.position, threatDistance, colliderBuffer, TeamManager.ThreatLayerMask);
        for (int i = 0; i < rayHits; i++) {
            Collider coll = colliderBuffer[i];
            Health health = coll.GetComponent<Health>();
            if (health != null && health.IsAlive && Ship.Owner.IsEnemy(health.Owner)) {
                nearbyTargets.Add(health);
            }
        }

        threatCheckPending = false;
        yield return null;
    }

    /// Updates the closest incoming threat collision
    private IEnumerable UpdateCollisionThreats () {

        if (this == null || gameObject == null) {
            yield break;
        }

        _collisionThreat = null;
        _collisionThreatValue = 0;

        // Example: a velocity of 20 units/s gives a probe point 60 units ahead with radius 20 * 3
        // + 10 = 70.
        Vector3 forwardPos = Ship.Position + Ship.Rigid.velocity * COLLISION_LOOK_AHEAD;
        float r = Ship.Rigid.velocity.magnitude * COLLISION_LOOK_AHEAD + 10; // 10 is a buffer
        // Create a point in the node_graph where the ship will be COLLISION_LOOK_AHEAD seconds in the future,
        // then check for nearby objects
        int rayHits = Physics.OverlapSphereNonAlloc(forwardPos, r, colliderBuffer, TeamManager.CollisionLayerMask);
        for (int i = 0; i < rayHits; i++) {
            Rigidbody rigid = colliderBuffer[i].attachedRigidbody;
            // Excludes the ship's own rigidbody so it never counts as a threat to itself.
            if (rigid != null && rigid != Ship.Rigid) {
                float thisVal = EvaluateCollision (rigid);
                // Only positive values replace the threat, so an empty scan leaves it null with
                // value 0.
                if (thisVal > _collisionThreatValue) {
                    _collisionThreatValue = thisVal;
                    _collisionThreat = rigid;
                }
            }
        }

        collisionCheckPending = false;
        yield return null;
    }

    // Returns a value in [-inf,inf] indicating how hard the given object will hit us
    private float EvaluateCollision (Rigidbody other) {

        float currDist = Vector3.Distance(Ship.Position, other.position);
        float futureDist = Vector3.Distance(Ship.Position + Ship.Rigid.velocity, other.position + other.velocity);

        // Example: 100 now and 98 after one second gives 3; a body moving away by more than 1 unit
        // returns 0.
        float closingDist = currDist - futureDist + 1f; // 1 here "rounds up" to ensure we avoid gradual collisions

        if (closingDist < 0) {
            // no collision
            return 0;
        }

        // The more massive the obstacle, the more imperative it is to avoid
        float massScale = other.mass / Ship.Rigid.mass;

        return closingDist * massScale;
    }

    /// <summary>
    /// Fields with matching names, including start, are copied by Reflect; waypoints are set
    /// separately.
    /// </summary>
    public object GetSaveData () {
        AIData save = new AIData ();
        Reflect.CopyValuesAndStrings(this, save);
        if (waypoints != null) {
            save.waypoints = waypoints;
        }
        return save;
    }

    /// <summary>
    /// The waypoint list is copied so the loaded object and the save data do not share one list.
    /// </summary>
    public void LoadFromData (object data) {
        AIData load = (AIData)data;
        Reflect.CopyValuesAndStrings(data, this);
        if (load.waypoints != null) {
            waypoints = new List<string>(load.waypoints);
        } else {
            load.waypoints = new List<string>();
        }
    }
    
}

[System.Serializable]
public class AIData {
    public Vector3 start;
    public List<string> waypoints;
    public float homebias;
    public float homeDistance;
    public float threatDistance;
    public float aggression;
    public float attackDistanceIdeal;
    public float attackDistanceMin;
    public float missileFireArcDegrees;
    public int missileWaveSize;
    public float missileWaveDelay;
    public float fighterWaveDelay;
    public float fighterMaxRange;
    public float engineTopSpeed;
    public float fleeDamageRatio;
    public float fleeSafeDistance;
}
