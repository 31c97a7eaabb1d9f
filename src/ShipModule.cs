/*
 * Ship module components. The ShipModule base finds its ship, caches its Health and Collider,
 * turns health into an Efficacy factor and saves its rotation and health. The subclasses scale
 * engine particles by thrust, launch fighters in timed waves, spawn missiles and projectiles from
 * the module's position, or carry stat and resource values. HullBurn attaches a burn effect once
 * health drops below full and feeds it the health ratio. Each module's Update defers to the base,
 * which turns off its collider while its health is near zero.
 */
using System.Collections.Generic;
using UnityEngine;

#region Specific Modules

public class ArmorModule : ShipModule
{
  public int armorRating = 0;
}

public class CargoModule : StatModule
{
}

public class CommandModule : StatModule
{
}

public class EngineModule : ShipModule
{
  public float thrust = 50;

  public ParticleSystem thrustParticles;
  public ParticleSystem turboParticles;

  private float maxRate;
  private ParticleSystem.EmissionModule thrustEmission;
  private ParticleSystem.EmissionModule turboEmission;

  /// <summary>
  /// The configured emission rate is taken as the full-thrust rate that Update scales.
  /// </summary>
  private void Awake ()
  {
    thrustParticles.Clear ();
    thrustEmission = thrustParticles.emission;
    maxRate = thrustEmission.rateOverTime.constant;

    if (turboParticles != null) {
      turboParticles.Clear ();
      turboEmission = turboParticles.emission;
    }
  }

  protected override void Update ()
  {
    if (ship == null) {
      return;
    }

    base.Update ();

    // Example: a configured rate of 40 with a thrust impulse of 0.5 gives 20 particles per second;
    // a negative impulse would give a negative rate.
    float rate = maxRate * ship.Engines.ThrustImpulse;
    thrustEmission.rateOverTime = new ParticleSystem.MinMaxCurve (rate);

    if (turboParticles != null) {
      // The turbo trail shows only while turbo is on and the ship is thrusting forward above 0.01.
      turboEmission.enabled = ship.Engines.TurboOn && ship.Engines.ThrustImpulse > 0.01f;
    }
  }
}

public class FighterModule : ShipModule
{
  public GameObject fighterPrefab;
  public int maxFighters = 4;
  public float launchRate = 2;
  public List<Vector3> formationPositions;

  List<Fighter> fighters = new List<Fighter> ();

  bool waveLaunching = false;
  Ship launchTarget;
  float launchTimer;
  float offsetAngle = 0;

  int fighterCounter = 0;
  Fighter leader;

  /// <summary>
  /// Capacity shrinks with damage: 4 fighters at an efficacy of 0.6 gives 2.4, which rounds to 2.
  /// </summary>
  public int MaxFighters {
    get {
      return (int)Mathf.Round (maxFighters * Efficacy);
    }
  }

  /// <summary>
  /// A new wave is ready only once every fighter launched earlier has been killed and removed in
  /// OnFighterKilled.
  /// </summary>
  public bool WaveReady {
    get {
      return fighters.Count == 0;
    }
  }

  protected override void Update ()
  {
    if (!ship.IsAlive) {
      return;
    }

    base.Update ();

    // At a launch rate of 2 the interval is 0.5 s. The timer stops counting once past that
    // interval and is reset only by Launch, so the first fighter of a new wave launches at once.
    if (launchTimer > 1 / launchRate) {
      if (waveLaunching && launchTarget != null) {
        Launch ();
      }
    } else {
      launchTimer += Time.deltaTime;
    }
  }

  public void LaunchWave (Ship target)
  {
    launchTarget = target;
    waveLaunching = true;
  }

  void Launch ()
  {    
    // launch fighter;
    GameObject fighterInstance = PrefabManager.GetInstance (fighterPrefab);
    Fighter fighter = fighterInstance.GetComponent<Fighter> ();

    fighter.TargetShip = launchTarget;
    fighter.transform.position = this.transform.position;
    fighter.transform.rotation = this.transform.rotation;
    fighter.Rigid.velocity = fighter.transform.forward * fighter.Drone.speed;

    // Each fighter follows the previous one from the same wave; the first fighter of a wave has no
    // leader.
    if (leader != null) {
      fighter.Drone.Leader = leader.Drone;
    } else {
      fighter.Drone.Leader = null;
    }

    // Formation slots are indexed by the number of fighters alive; a fighter beyond the list keeps
    // its prefab's formationPosition.
    if (formationPositions.Count > fighters.Count) {
      fighter.Drone.formationPosition = formationPositions [fighters.Count];
    }

    foreach (TrailRenderer trail in fighter.GetComponentsInChildren<TrailRenderer>()) {
      trail.Clear ();
    }

    // The trails are cleared before this half-unit nudge.
    fighter.transform.position += fighter.transform.forward * 0.5f;
    fighter.Owner.teamId = ship.Owner.teamId;

    // The handler removes the fighter from the list when it is killed, which is what makes
    // WaveReady true again.
    fighter.Health.OnKilled += OnFighterKilled;
    fighters.Add (fighter);

    // Determine if wave is over
    if (fighterCounter + 1 >= MaxFighters) {
      waveLaunching = false;
      launchTarget = null;
      fighterCounter = 0;
      leader = null;
    } else {
      fighterCounter++;
      leader = fighter;
    }

    launchTimer = 0;
  }

  void OnFighterKilled (Health health)
  {
    Fighter fighter = health.GetComponent<Fighter> ();
    fighters.Remove (fighter);
    // Unsubscribing keeps a pooled fighter that is reused from calling this handler twice.
    health.OnKilled -= OnFighterKilled;
  }
}

public class HullBurn : MonoBehaviour
{
  public BurnEffect effect;
  GameObject hullburn;
  Health health;

  private void Awake ()
  {
    health = GetComponent<Health> ();
  }

  private void Update ()
  {
    float healthPercent = health.HealthPercent;
    // The effect is spawned once, the first time health falls below full. From then on its health
    // ratio is updated every frame while health stays below 1.
    if (healthPercent < 1) {
      if (hullburn == null) {
        SpawnEffect ();
      }
      effect.HealthRatio = healthPercent;
    }
  }

  void SpawnEffect ()
  {
    hullburn = PrefabManager.GetInstance ("Hull Burn");
    hullburn.transform.parent = this.transform;
    hullburn.transform.localScale = Vector3.one;
    // Random spot within half a unit in x and z, raised to a local height of 1.
    Vector3 pos = Random.insideUnitSphere * 0.5f;
    pos.y = 1f;
    hullburn.transform.localPosition = pos;
    effect = hullburn.GetComponent<BurnEffect> ();
  }
}

public class MissileModule : StatModule
{
  public GameObject missilePrefab;
  public float fabricationTime = 10;

  /// <summary>
  /// The missile starts at the module's x and z with y set to 0, half a unit ahead along its
  /// facing, and on its ship's team; the target may be null.
  /// </summary>
  public Missile Fire (Health target = null)
  {
    GameObject missileInstance = PrefabManager.GetInstance (missilePrefab);
    Missile missile = missileInstance.GetComponent<Missile> ();

    missile.Target = target;
    missile.transform.rotation = this.transform.rotation;
    missile.transform.position = new Vector3 (this.transform.position.x, 0, this.transform.position.z);
    missile.transform.position += missile.transform.forward * 0.5f;
    missile.Owner.teamId = this.ship.Owner.teamId;
    SoundManager.PlaySound (SoundManager.GameSound.MISSILE_LAUNCH, this.transform.position, 0.5f);

    return missile;
  }
}

public class ReactorModule : StatModule
{
  public float energyProduction = 0;
}

public class TurretModule : ShipModule
{
  public Projectile projectilePrefab;
  public float projectileSpeed;
  public float fireRate = 1;
  public Renderer muzzleFlash;
  public float flashDuration = 0.1f;
  public GameSound fireSound;

  protected override void Update ()
  {
    base.Update ();
    if (muzzleFlash != null) {
      Color flashColor = muzzleFlash.material.GetColor ("_TintColor");
      // The flash alpha fades by 0.1 per frame, so a full flash is gone in 10 frames.
      flashColor.a = Mathf.MoveTowards (flashColor.a, 0, 0.1f);
      muzzleFlash.material.SetColor ("_TintColor", flashColor);
    }
  }

  public Projectile Fire (Vector3 targetPos)
  {
    // The projectile is fetched from the pool by the prefab's name.
    GameObject projectileInstance = PrefabManager.GetInstance (projectilePrefab.name);
    Projectile projectile = projectileInstance.GetComponent <Projectile> ();
    projectile.transform.position = new Vector3 (this.transform.position.x, 0, this.transform.position.z);
    projectile.transform.LookAt (targetPos);
    projectile.transform.position += projectile.transform.forward * 0.85f;
    // The projectile takes its speed along its aim plus the ship's velocity at the turret's point,
    // so moving or spinning ships carry their shots along with them.
    projectile.Rigidbody.velocity = projectile.transform.forward * projectileSpeed + ship.Rigid.GetPointVelocity (this.transform.position);
    projectile.Owner.teamId = this.ship.Owner.teamId;

    if (muzzleFlash != null) {
      muzzleFlash.material.SetColor ("_TintColor", Color.white);
      muzzleFlash.transform.rotation = projectile.transform.rotation;
    }

    SoundManager.PlaySound (SoundManager.GameSound.TURRET_FIRE, this.transform.position, 0.5f);
    return projectile;
  }
}

#endregion

public class ShipModule : MonoBehaviour, ISaveable <ModuleData>
{
  public string moduleName;
  public string prefabId;
  public float mass = 1;
  public HexCoordinates coordinates;
  public Ship ship;
  public GameObject dropPrefab;
  public float dropProbability = 0;

  Health _health;
  Collider _collider;

  public Health Health {
    get {
      if (_health == null) {
        _health = GetComponent<Health> ();
      }
      return _health;
    }
  }

  /// <summary>
  /// Player modules lose effect more gently: at 25% health the efficacy is sqrt(0.25) = 0.5, and at
  /// 1% it would be 0.1 but is raised to the 0.25 floor. Other ships' modules scale linearly with
  /// health.
  /// </summary>
  public float Efficacy {
    get {
      if (ship == Player.PlayerShip) {
        return Mathf.Max (Mathf.Sqrt (Health.HealthPercent), 0.25f);
      } else {
        return Health.HealthPercent;
      }
    }
  }

  /// <summary>
  /// The yaw is truncated to whole degrees in Unity's 0 to 360 range.
  /// </summary>
  public int Rotation {
    get {
      return (int)transform.localEulerAngles.y;
    }
    set {
      Vector3 rot = transform.localEulerAngles;
      rot.y = value;
      transform.localEulerAngles = rot;
    }
  }

  public bool IsAlive {
    get {
      if (Health != null) {
        return Health.current > 0;
      } else {
        return false;
      }
    }
  }

  public Collider Collider {
    get {
      if (_collider == null) {
        _collider = GetComponent<Collider> ();
      }
      return _collider;
    }
  }

  private void Start ()
  {
    // A ship assigned in advance is kept; otherwise the nearest Ship up the hierarchy is used.
    if (ship == null) {
      ship = GetComponentInParent<Ship> ();
    }
  }

  protected virtual void Update ()
  {
    if (ship == null || !ship.IsAlive) {
      return;
    }

    // A module with health below 0.1 stops colliding, and its collider comes back on if health
    // rises again.
    if (Health.current < 0.1f) {
      Collider.enabled = false;
    } else {
      Collider.enabled = true;
    }
  }

  /// <summary>
  /// The prefab name comes from the GameObject's name, so that name must match a prefab that can be
  /// loaded.
  /// </summary>
  public ModuleData GetSaveData ()
  {
    return new ModuleData
    {
      prefabName = gameObject.name,
      position = coordinates,
      rotation = Rotation,
      health = Health.current
    };
  }

  /// <summary>
  /// Only rotation and health are restored here. A saved health above the current maximum is
  /// clamped to the maximum.
  /// </summary>
  public void LoadFromData (ModuleData data)
  {
    Rotation = data.rotation;
    Health.current = data.health;
    if (Health.current > Health.maxHealth) {
      Health.current = Health.maxHealth;
    }
  }
}

[System.Serializable]
public class ModuleData
{
  public string prefabName;
  public HexCoordinates position;
  public int rotation;
  public float health;

  public ModuleData ()
  {
  }
}
