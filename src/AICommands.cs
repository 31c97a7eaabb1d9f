/*
 * Runs one ship's AI behaviour for a short span. Each frame UpdateCommand steers the engines and
 * runs the firing logic of each weapon system that has modules, then ages the command. Subclasses
 * supply InterceptVector, which SteeringVector blends with a flee vector away from the AI's
 * collision threat. They also supply CommandValue, a score that can be compared across commands.
 * The turret target, training level and missile wave counters belong to each command instance,
 * while the fighter wave timer lives on the ShipAI and so carries over from one command to the
 * next.
 */
using UnityEngine;

/// <summary>
/// AICommands are the state and behavior of ship AI, independent of a specific ship.
/// </summary>
public abstract class AICommand
{
    protected bool _isComplete;
    /// <summary>
    /// Lifetime in seconds. The constructor sets it to 2.5, and once stateAge passes it IsComplete
    /// reports true.
    /// </summary>
    private float maxAge;
    private ShipAI _ai;

    /// <summary>
    /// Kept across frames until it dies, then chosen again by ChooseTurretTarget.
    /// </summary>
    private Health turretTarget;

    /// <summary>
    /// Missiles fired in the current wave, and the seconds waited since the wave filled; see
    /// UpdateMissiles.
    /// </summary>
    private int missileWaveCount;
    private float missileWaveTimer;

    /// <summary>
    /// Seconds this command has run, summed from Time.deltaTime in UpdateCommand.
    /// </summary>
    private float stateAge;

    /// <summary>
    /// Turret accuracy from 0 to 1. It resets to 0 on each target choice and rises by
    /// turretTrainingRate per shot, so aim tightens on a target over time.
    /// </summary>
    private float training;

    public AICommand(ShipAI ai)
    {
        _ai = ai;
        maxAge = 2.5f;
    }

    /// <summary>
    /// AttackCommand returns -1 here once its target is gone.
    /// </summary>
    public abstract float CommandValue { get; }

    protected abstract Vector3 InterceptVector { get; }

    public virtual bool IsComplete
    {
        get
        {
            if (stateAge > maxAge) return true;
            return false;
        }
    }

    public float Age
    {
        get { return stateAge; }
    }

    protected ShipAI ShipAI
    {
        get
        {
            return _ai;
        }
    }

    protected Ship Ship
    {
        get
        {
            return _ai.Ship;
        }
    }

    protected virtual Vector3 SteeringVector
    {
        get
        {
            // Avoidance is clamped to 90% of the intercept's length. The result is rotated toward
            // avoidance by half the angle between them, and a maxMagnitudeDelta of 0 keeps the
            // intercept's length. Example: intercept east and avoidance north give 90 degrees, so
            // the steering points northeast. With no threat, avoidance is zero, Vector3.Angle
            // gives 0 and steering equals the intercept.
            var intercept = Vector3.ClampMagnitude(InterceptVector, _ai.engineTopSpeed);
            var avoidance = Vector3.ClampMagnitude(AvoidanceVector, intercept.magnitude * 0.9f);
            var avoidanceWeight = Vector3.Angle(intercept, avoidance) * Mathf.Deg2Rad;
            var steering = Vector3.RotateTowards(intercept, avoidance, avoidanceWeight / 2, 0);
            // The debug visualizers are optional and are written only when assigned.
            if (_ai.interceptVis != null)
            {
                _ai.interceptVis.vector = intercept;
            }
            if (_ai.avoidVis != null)
            {
                _ai.avoidVis.vector = avoidance;
            }

            var maxSpeed = ShipAI.engineTopSpeed;
            return Vector3.ClampMagnitude(steering, maxSpeed);
        }
    }

    protected virtual Vector3 AvoidanceVector
    {
        get
        {
            var threat = _ai.CollisionThreat;
            if (threat == null)
            {
                return Vector3.zero;
            }

            // Points straight away from the threat at full engine speed.
            var flee = (_ai.transform.position - threat.transform.position).normalized * _ai.engineTopSpeed;
            return flee;
        }
    }

    public virtual void UpdateCommand()
    {
        if (Ship.Engines.HasModules)
        {
            UpdateEngines(SteeringVector);
        }

        if (Ship.Turrets.HasModules)
        {
            UpdateTurrets();
        }

        if (Ship.Missiles.HasModules)
        {
            UpdateMissiles();
        }

        if (Ship.Fighters.HasModules)
        {
            UpdateFighters();
        }

        // The age advances after the systems are updated, so the final frame still steers and
        // fires.
        stateAge += Time.deltaTime;

        if (maxAge > 0 && stateAge > maxAge)
        {
            _isComplete = true;
        }
    }

    protected float NormalizedProximity(Vector3 pos1, Vector3 pos2, float range)
    {
        var dist = Vector3.Distance(pos1, pos2);
        if (dist > range) return 0f;
        // Gives 1 at the same spot and falls to 0 at range. Example: range 100 and distance 25
        // give 0.75.
        return (range - dist) / range;
    }

    protected virtual void UpdateEngines(Vector3 targetDir)
    {
        if (Ship.Engines.ModuleCount == 0)
        {
            return;
        }

        // Cosine between the desired direction and the ship's nose. It is negative when the target
        // lies behind, which leaves thrust at 0.
        var velocityDot = Vector3.Dot(targetDir.normalized, ShipAI.transform.forward);
        var targetDeg = Intercept.DeltaDegrees(ShipAI.transform, targetDir);

        // Thrusts only when the forward share of the desired speed beats the current speed.
        // Example: desired 10 at 60 degrees off gives 5, so a ship already moving at 6 coasts.
        if (targetDir.magnitude * velocityDot > Ship.Rigid.velocity.magnitude)
        {
            Ship.Engines.ThrustImpulse = targetDir.magnitude * velocityDot;
        }
        else
        {
            Ship.Engines.ThrustImpulse = 0;
        }

        // Turns only when more than 5 degrees off and the vector is not near zero. The impulse is
        // scaled so 120 degrees gives 1; for example 30 degrees gives 0.25.
        if (Mathf.Abs(targetDeg) > 5f && targetDir.magnitude > 0.01f)
        {
            Ship.Engines.TurnImpulse = targetDeg / 120f;
        }
        else
        {
            Ship.Engines.TurnImpulse = 0;
        }
        // Else, stop spinning.
    }

    protected virtual void UpdateTurrets()
    {
        if (!Ship.Turrets.IsReadyToFire)
        {
            return;
        }

        // A dead target is dropped so a new one is chosen in the same call.
        if (turretTarget != null && !turretTarget.IsAlive)
        {
            turretTarget = null;
        }

        if (turretTarget == null)
        {
            ChooseTurretTarget();
        }

        if (turretTarget != null)
        {
            Ship.Turrets.Fire(TurretFirePosition());
            training = Mathf.MoveTowards(training, 1f, _ai.turretTrainingRate);
        }
    }

    protected Vector3 TurretFirePosition()
    {
        var targetPos = Ship.Position;
        if (turretTarget != null)
        {
            var dist = Vector3.Distance(Ship.Position, turretTarget.transform.position);
            // The inaccurate point scatters within a sphere as wide as the distance. accFactor is
            // random between training and 1, so at training 1 every shot uses the intercept point.
            var inaccurate = turretTarget.transform.position + (Random.insideUnitSphere * dist);
            var accurate = Intercept.FirstOrderIntercept(Ship.Position, Vector3.zero, 100f, turretTarget.transform.position, turretTarget.Rigidbody.velocity);
            var accFactor = Random.Range(training, 1f);
            targetPos = Vector3.Lerp(inaccurate, accurate, accFactor);
            // Flattened so the aim stays on the play plane.
            targetPos.y = 0;
        }
        return targetPos;
    }

    /// <summary>
    /// Picks the closest live target within 90% of turret range, since priority is (range - dist) /
    /// range. Example with range 100: distance 20 gives 0.8 and beats distance 85 at 0.15, while
    /// distance 95 is skipped. With no candidate, turretTarget stays null.
    /// </summary>
    protected virtual void ChooseTurretTarget()
    {
        turretTarget = null;
        var turretRange = Ship.Turrets.Range;
        var priority = -999f;
        var nearbyTargets = _ai.NearbyTargets;
        foreach (var potentialTarget in nearbyTargets)
        {
            if (potentialTarget == null)
            {
                continue;
            }

            var dist = Vector3.Distance(Ship.transform.position, potentialTarget.transform.position);
            if (dist < turretRange * 0.9f)
            {
                var prio = (turretRange - dist) / turretRange;
                if (prio > priority)
                {
                    turretTarget = potentialTarget;
                    priority = prio;
                }
            }
        }
        training = 0f;
    }

    /// <summary>
    /// Fires one missile per ready shot at the first enemy in range and inside the fire arc, until
    /// missileWaveSize missiles are out. It then waits missileWaveDelay seconds before starting a
    /// new wave.
    /// </summary>
    protected virtual void UpdateMissiles()
    {
        if (!Ship.Missiles.IsReadyToFire)
        {
            return;
        }

        if (missileWaveCount < ShipAI.missileWaveSize)
        {
            Ship missileTarget = null;
            foreach (var ship in GameWorld.Ships)
            {
                if (ship == null)
                {
                    continue;
                }

                if (Ship.Owner.IsEnemy(ship.Owner) &&
                    Vector3.Distance(ShipAI.transform.position, ship.transform.position) < Ship.Missiles.Range &&
                    Mathf.Abs(Vector3.Angle(ShipAI.transform.forward, ship.Position - Ship.Position)) < ShipAI.missileFireArcDegrees)
                {
                    missileTarget = ship;
                    break;
                }
            }

            if (missileTarget != null)
            {
                // Aims at the Health of the module at the target's origin hex.
                Ship.Missiles.Fire(missileTarget.GetModuleAt(HexCoordinates.Origin).Health);
                ++missileWaveCount;
            }
        }
        else
        {
            if (missileWaveTimer < ShipAI.missileWaveDelay)
            {
                missileWaveTimer += Time.deltaTime;
            }
            else
            {
                missileWaveCount = 0;
                missileWaveTimer = 0;
            }
        }
    }

    protected virtual void UpdateFighters()
    {
        if (Ship.Fighters.WavesReady == 0)
        {
            return;
        }

        // The timer only grows while below the delay and resets only on a launch, so with no enemy
        // in fighterMaxRange the wave stays ready and launches as soon as one appears.
        if (ShipAI.fighterWaveTimer >= ShipAI.fighterWaveDelay)
        {
            Ship fighterTarget = null;
            foreach (var ship in ShipAI.Team.EnemyShips)
            {
                if (Ship.Owner.IsEnemy(ship.Owner) &&
                    Vector3.Distance(ShipAI.transform.position, ship.transform.position) < ShipAI.fighterMaxRange)
                {
                    fighterTarget = ship;
                    break;
                }
            }

            if (fighterTarget != null)
            {
                Ship.Fighters.LaunchWave(fighterTarget);
                ShipAI.fighterWaveTimer = 0f;
            }
        }
        else
        {
            ShipAI.fighterWaveTimer += Time.deltaTime;
        }
    }
}

public class AttackCommand : AICommand
{
    private Ship target;

    public AttackCommand(ShipAI ai, Ship target) : base(ai)
    {
        this.target = target;
    }

    public override float CommandValue
    {
        get
        {
            if (target == null)
            {
                return -1;
            }

            // Averages how close the target is to home and to this ship, then weights by
            // aggression. Example with threatDistance 1000: 200 from home gives 0.8 and 600 from
            // the ship gives 0.4, for 0.6 times aggression.
            var homeProximity = NormalizedProximity(ShipAI.HomePosition, target.Position, ShipAI.threatDistance);
            var targetProximity = NormalizedProximity(ShipAI.Ship.Position, target.Position, ShipAI.threatDistance);
            
            return (homeProximity + targetProximity) * 0.5f * ShipAI.aggression;
        }
    }

    protected override Vector3 InterceptVector
    {
        get
        {
            if (target == null)
            {
                return Vector3.zero;
            }

            // Points from the target to this ship.
            var directionToTarget = ShipAI.Ship.Position - target.Position;
            var distanceToTarget = directionToTarget.magnitude;

            // Outside the band, the waypoint is attackDistanceIdeal from the target on the line
            // through this ship. One fifth of the offset is returned, so the approach slows as the
            // ship nears it.
            if (distanceToTarget < ShipAI.attackDistanceMin || distanceToTarget > ShipAI.attackDistanceIdeal)
            {
                var moveToWaypoint = target.Position + (directionToTarget.normalized * ShipAI.attackDistanceIdeal);
                return (moveToWaypoint - ShipAI.Ship.Position) / 5;
            }
            else
            {
                // Inside the band, only a small nudge toward the target.
                var waveVector = (target.Position - ShipAI.Ship.Position).normalized * 0.1f;
                return waveVector;
            }
        }
    }
}

public class HomeCommand : AICommand
{
    public HomeCommand(ShipAI ai) : base(ai)
    {
    }

    public override float CommandValue
    {
        get
        {
            // Grows linearly with Homesickness; for example, 30 gives 0.5 times homebias.
            return (ShipAI.Homesickness / 60) * ShipAI.homebias;
        }
    }

    protected override Vector3 InterceptVector
    {
        get
        {
            // One fifth of the offset to home, so the speed falls as the ship closes in before the
            // clamp to top speed.
            return (ShipAI.HomePosition - ShipAI.transform.position) / 5;
        }
    }
}
