/*
 * A ship is a rigidbody object built from hex-positioned child modules under moduleContainer.
 * RefreshBuild rebuilds the coordinate-to-module lookup from those children, derives mass, centre
 * of mass and radius, hooks each module's death event, and hands the module set to the system
 * components that the lazy getters fetch or add. Each in-game frame, Update repairs the most
 * damaged module, compares summed health with the total captured by RefreshTotalHealth, and kills
 * the bridge below hullCollapse. A module death splits off orphaned modules, then destroys the
 * ship or rebuilds it. Collisions deal impulse-based damage to the struck modules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[RequireComponent( typeof( Rigidbody ) )]
public class Ship : PersistentObject {

  /// <summary>
  /// Applied to the rigidbody on every RefreshBuild.
  /// </summary>
  public const float ANGULAR_DRAG = 16f;
  /// <summary>
  /// A relative impulse at or below COLLISION_MIN_IMPULSE does no damage; COLLISION_DAMAGE scales
  /// only the excess above it.
  /// </summary>
  public const float COLLISION_MIN_IMPULSE = 60f;
  public const float COLLISION_DAMAGE = 0.01f;

  public Transform moduleContainer;

  /// <summary>
  /// Set by Update: 1 at full health, 0 at the collapse threshold and negative below it; it keeps
  /// its old value on frames where Update returns early.
  /// </summary>
  public float hullIntegrity;
  /// <summary>
  /// Fraction of total module max health below which the bridge is killed; zero or less makes
  /// Update return before repair, collapse and icon colouring.
  /// </summary>
  public float hullCollapse = 0.5f;

  /// <summary>
  /// Keyed by hex coordinate; only RefreshBuild fills it, from the container's children.
  /// </summary>
  private Dictionary<HexCoordinates, ShipModule> modules = new Dictionary<HexCoordinates, ShipModule>();

  private Owner _owner = null;
  private EntityStats _stats = null;
  private ShipResources _resources = null;
  protected Rigidbody _rigid = null;
  /// <summary>
  /// Length of the farthest module's local position, set by RefreshBuild.
  /// </summary>
  private float _radius = 0;

  private CommandSystem _commandSystem = null;
  private ReactorSystem _reactorSystem = null;
  private EngineSystem _engineSystem = null;
  private ArmorSystem _armorSystem = null;
  private CargoSystem _cargoSystem = null;
  private TurretSystem _turretSystem = null;
  private MissileSystem _missileSystem = null;
  private FighterSystem _fighterSystem = null;

  /// <summary>
  /// Sum of module maxHealth from the last RefreshTotalHealth call, which Start makes; modules
  /// gained or lost later do not change this denominator until it is called again.
  /// </summary>
  private float totalHealth;

  private ShipAI _ai = null;

  //***********************
  //  Public methods

  public float Scale {
    get { return this.transform.localScale.x; }
    // Clamps to 0.01 and applies uniformly; the getter reads only x, so it relies on that uniform
    // scale.
    set {
      float scale = value;
      if ( scale < 0.01f ) {
        Debug.LogError( "Scale too low, setting to 0.01f" );
        scale = 0.01f;
      }
      this.transform.localScale = new Vector3( scale, scale, scale );
    }
  }
  public Owner Owner {
    get {
      if ( this._owner == null ) {
        this._owner = this.GetComponent<Owner>();
      }
      return this._owner;
    }
  }
  /// <summary>
  /// Stats, Resources, AI and most system getters below look for the component on this object, add
  /// one if none exists, then cache it; Owner and Rigid only look it up.
  /// </summary>
  public EntityStats Stats {
    get {
      if ( this._stats == null ) {
        this._stats = this.GetComponent<EntityStats>();
      }
      if ( this._stats == null ) {
        this._stats = this.gameObject.AddComponent<EntityStats>();
      }
      return this._stats;
    }
  }
  public ShipResources Resources {
    get {
      if ( this._resources == null ) {
        this._resources = this.GetComponent<ShipResources>();
      }
      if ( this._resources == null ) {
        this._resources = this.gameObject.AddComponent<ShipResources>();
      }
      return this._resources;
    }
  }
  public Rigidbody Rigid {
    get {
      if ( this._rigid == null ) {
        this._rigid = this.GetComponent<Rigidbody>();
      }
      return this._rigid;
    }
  }
  public float Radius {
    get {
      // Padded by half a cell before scaling: a farthest module at 3 units with scale 2 gives (3 +
      // 0.5) * 2 = 7.
      return ( this._radius + 0.5f ) * this.Scale;
    }
  }
  public CommandSystem CommandSystem {
    get {
      if ( this._commandSystem == null ) {
        this._commandSystem = this.GetComponent<CommandSystem>();
      }
      if ( this._commandSystem == null ) {
        this._commandSystem = this.gameObject.AddComponent<CommandSystem>();
      }
      return this._commandSystem;
    }
  }
  public ReactorSystem Reactor {
    get {
      if ( this._reactorSystem == null ) {
        this._reactorSystem = this.GetComponent<ReactorSystem>();
      }
      if ( this._reactorSystem == null ) {
        this._reactorSystem = this.gameObject.AddComponent<ReactorSystem>();
      }
      return this._reactorSystem;
    }
  }
  public EngineSystem Engines {
    get {
      if ( this._engineSystem == null ) {
        this._engineSystem = this.GetComponent<EngineSystem>();
      }
      if ( this._engineSystem == null ) {
        this._engineSystem = this.gameObject.AddComponent<EngineSystem>();
      }
      return this._engineSystem;
    }
  }
  public ArmorSystem Armor {
    get {
      if ( this._armorSystem == null ) {
        this._armorSystem = this.GetComponent<ArmorSystem>();
      }
      if ( this._armorSystem == null ) {
        this._armorSystem = this.gameObject.AddComponent<ArmorSystem>();
      }
      return this._armorSystem;
    }
  }
  public CargoSystem Cargo {
    get {
      if ( this._cargoSystem == null ) {
        this._cargoSystem = this.GetComponent<CargoSystem>();
      }
      if ( this._cargoSystem == null ) {
        this._cargoSystem = this.GetComponent<CargoSystem>();
      }
      return this._cargoSystem;
    }
  }
  public TurretSystem Turrets {
    get {
      if ( this._turretSystem == null ) {
        this._turretSystem = this.GetComponent<TurretSystem>();
      }
      if ( this._turretSystem == null ) {
        this._turretSystem = this.gameObject.AddComponent<TurretSystem>();
      }
      return this._turretSystem;
    }
  }
  public MissileSystem Missiles {
    get {
      if ( this._missileSystem == null ) {
        this._missileSystem = this.GetComponent<MissileSystem>();
      }
      if ( this._missileSystem == null ) {
        this._missileSystem = this.gameObject.AddComponent<MissileSystem>();
      }
      return this._missileSystem;
    }
  }
  public FighterSystem Fighters {
    get {
      if ( this._fighterSystem == null ) {
        this._fighterSystem = this.GetComponent<FighterSystem>();
      }
      if ( this._fighterSystem == null ) {
        this._fighterSystem = this.gameObject.AddComponent<FighterSystem>();
      }
      return this._fighterSystem;
    }
  }
  public ShipAI AI {
    get {
      if ( this._ai == null ) {
        this._ai = this.GetComponent<ShipAI>();
      }
      if ( this._ai == null ) {
        this._ai = this.gameObject.AddComponent<ShipAI>();
      }
      return this._ai;
    }
  }

  public ShipModule Bridge {
    // The bridge is whatever module sits at the origin cell, or null if none does.
    get { return this.GetModuleAt( HexCoordinates.Origin ); }
  }
  public ICollection<ShipModule> Modules {
    // A live view of the dictionary's values, so it reflects later RefreshBuild and RemoveModule
    // edits without being fetched again.
    get { return this.modules.Values; }
  }

  protected override void Start() {
    base.Start();

    // The build must come first so the health total sums the modules it just collected.
    this.RefreshBuild();
    this.RefreshTotalHealth();
  }

  /// <summary>
  /// Runs only in game (IN_GAME): repairs the single most damaged module each frame, then derives hull
  /// integrity and checks for collapse.
  /// </summary>
  private void Update() {

    float totalIntegrity = 0;
    if ( GameManager.Context != GameManager.GameContext.IN_GAME ) {
      return;
    }

    // When hullCollapse is 0, skip collapse behaviours.
    if ( this.hullCollapse <= 0 ) {
      // Returning here skips repair and icon colouring as well as the collapse check.
      return;
    }

    // Automatically repair modules within hull
    float repairAmount = this.Stats.GetStatValue( Stat.REPAIR_RATE_100 )
                       * 0.01f * Time.deltaTime;

    // Only the module missing the most health is repaired this frame; on a tie the first one in
    // enumeration order wins, and an undamaged ship repairs nothing.
    ShipModule repairable = null;
    float maxRepair = 0;

    foreach ( ShipModule module in this.modules.Values ) {

      float healthToRepair = module.Health.maxHealth - module.Health.current;
      if ( healthToRepair > maxRepair ) {
        repairable = module;
        maxRepair = healthToRepair;
      }

      // Health is summed before the repair below is applied, so this frame's repair first counts
      // toward integrity next frame.
      totalIntegrity += module.Health.current;
    }

    if ( repairable != null ) {
      repairable.Health.Repair( repairAmount );
    }

    // Compute hull integrity.
    float percentHealth = totalIntegrity / this.totalHealth;

    // If hull integrity falls below collapse, kill bridge.
    if ( percentHealth < this.hullCollapse ) {
      ShipModule bridge = this.GetModuleAt( HexCoordinates.Origin );
      if ( bridge != null ) {
        bridge.Health.Kill();
      }
    }

    // With hullCollapse 0.5 and 75% of total health: (0.75 - 0.5) / (1 - 0.5) = 0.5.
    this.hullIntegrity = ( percentHealth - this.hullCollapse ) / ( 1 - this.hullCollapse );

    // Update color of EdgeDarConstact to reflect alliegance
    if ( this.EdgedarTarget != null ) {
      // The icon colour follows whether the owner is hostile to the player team.
      if ( this.Owner.IsEnemy( TeamId.PLAYER ) ) {
        this.EdgedarTarget.iconColor = Manager<TeamManager>.Instance.enemyColor;
      } else {
        this.EdgedarTarget.iconColor = Manager<TeamManager>.Instance.friendlyColor;
      }
    }
  }

  /// <summary>
  /// Rejects an occupied coordinate; otherwise parents the module under moduleContainer at its grid
  /// cell's position with identity rotation and unit scale, and registers it as a stat modifier. It
  /// does not enter the lookup or hook OnKilled here; RefreshBuild does both when it next scans the
  /// container.
  /// </summary>
  public void AddModule( ShipModule module, HexCoordinates coordinates ) {
    if ( this.modules.ContainsKey( coordinates ) ) {
      Debug.LogError( "Already module at " + coordinates
                           + " (" + this.modules[coordinates] + ")" );
      return;
    }

    module.coordinates = coordinates;
    module.ship = this;
    module.transform.parent = this.moduleContainer;
    module.transform.localRotation = Quaternion.identity;
    module.transform.localPosition = Manager<Shipbuilder>.Instance.shipGrid.GetCellPosition( coordinates );
    module.transform.localScale = new Vector3( 1, 1, 1 );

    if ( module is IStatModifier ) {
      this.Stats.AddStatModifier( ( IStatModifier ) module );
    }
  }

  /// <summary>
  /// Removes the module from the lookup and unhooks its death handler and stat modifier, but leaves
  /// its transform under moduleContainer, so a later RefreshBuild picks it up again unless the
  /// caller detaches it.
  /// </summary>
  public void RemoveModule( ShipModule module ) {
    this.modules.Remove( module.coordinates );
    module.Health.OnKilled -= this.OnModuleKilled;

    if ( module is IStatModifier ) {
      this.Stats.RemoveStatModifier( ( IStatModifier ) module );
    }
  }

  public ShipModule GetModuleAt( HexCoordinates coordinates ) {
    if ( this.modules.ContainsKey( coordinates ) ) {
      return this.modules[coordinates];
    }
    return null;
  }

  /// <summary>
  /// Unlike GetModuleAt, this treats a dead module as absent; the orphan flood fill uses it as its
  /// test.
  /// </summary>
  public bool HasModuleAt( HexCoordinates coord ) {
    if ( this.modules.ContainsKey( coord ) ) {
      return this.modules[coord].IsAlive;
    }

    return false;
  }

  /// <summary>
  /// This method organizes all the child ShipModule components into lookup tables for all the section systems.
  /// </summary>
  public void RefreshBuild() {

    float totalMass = 0;
    // The lookup is rebuilt from scratch, so only modules currently under moduleContainer remain
    // in it.
    this.modules.Clear();
    Vector3 massCenter = Vector3.zero;
    this._radius = 0;

    foreach ( Transform child in this.moduleContainer ) {

      // Get the module.
      ShipModule module = child.GetComponent<ShipModule>();
      if ( module == null ) {
        Debug.LogWarning( "Module container contains non-module child" );
        continue;
      }

      // Check that there are no other modules in the lookup at that position.
      if ( this.modules.ContainsKey( module.coordinates ) ) {
        Debug.LogError( "Multiple modules with same coordinates." );
        continue;
      }

      // Add module to statmodifier lists
      if ( module is IStatModifier ) {
        this.Stats.AddStatModifier( ( IStatModifier ) module );
      }

      // Set the module up in the ship components.
      this.modules[module.coordinates] = module;     // Add to map lookup
      totalMass += module.mass;       // Sum the mass to find the aggregative mass of the ship
      // Positions are summed and later averaged, so the centre of mass is the plain mean of module
      // positions, not weighted by mass.
      massCenter += module.transform.localPosition;

      // This reflects only the stat modifiers registered so far; Armor.RefreshModules below
      // overwrites it with the full stat plus neighbour bonuses.
      module.Health.armorRating = this.Stats.GetStatValue( Stat.ARMOR );

      if ( module.transform.localPosition.magnitude > this._radius ) {
        this._radius = module.transform.localPosition.magnitude;
      }

      // Unsubscribing first means a module kept across several rebuilds stays subscribed exactly
      // once.
      module.Health.OnKilled -= this.OnModuleKilled;
      module.Health.OnKilled += this.OnModuleKilled;
    }

    // Calculate mass center
    if ( this.modules.Count > 0 ) {
      // Skipped for an empty ship so the centre stays at zero instead of being divided by zero.
      massCenter /= this.modules.Count;
    }

    // Set ship to have physical mass proportional to scale
    this.Rigid.centerOfMass = massCenter;
    // Mass scales linearly with Scale: modules totalling 40 at scale 1.5 give 60.
    this.Rigid.mass = totalMass * this.Scale;
    this.Rigid.angularDrag = Ship.ANGULAR_DRAG;

    // Every system gets the same live collection. Armor resets each module's rating and adds
    // neighbour bonuses, so it must run after the lookup is complete.
    this.CommandSystem.RefreshModules( this.modules.Values );
    this.Reactor.RefreshModules( this.modules.Values );
    this.Engines.RefreshModules( this.modules.Values );
    this.Armor.RefreshModules( this.modules.Values );
    this.Turrets.RefreshModules( this.modules.Values );
    this.Missiles.RefreshModules( this.modules.Values );
    this.Fighters.RefreshModules( this.modules.Values );
  }

  /// <summary>
  /// Update divides the live health sum by this total.
  /// </summary>
  public void RefreshTotalHealth() {
    this.totalHealth = 0;
    foreach ( ShipModule module in this.modules.Values ) {
      this.totalHealth += module.Health.maxHealth;
    }
  }

  public ICollection<ShipModule> DisconnectedModules() {

    HashSet<ShipGridCell> connected = new HashSet<ShipGridCell>();

    return null;
  }

  //***********************
  //  Persistence methods

  public override PersistentData GetSaveData() {
    // Saves the default persistent fields plus one entry per module in the lookup; LoadFromData
    // passes that list to BuildShipFromData to recreate the children.
    ShipData data = new ShipData();
    this.PopulateDefaultSave( data );

    data.moduleData = new List<ModuleData>();
    foreach ( ShipModule module in this.modules.Values ) {
      data.moduleData.Add( module.GetSaveData() );
    }
    return data;
  }

  public override void LoadFromData( PersistentData data ) {
    base.LoadFromData( data );
    // The cast throws if the data is not ShipData.
    ShipData shipData = ( ShipData ) data;
    Shipbuilder.BuildShipFromData( this, shipData );
  }

  protected override void Kill() {
    base.Kill();
    // Destroying the ship object also destroys every child module with it.
    GameObject.Destroy( this.gameObject );
  }

  public override void EditorUpdate() {
    // Rebuilds from the children and resets every module to full health, so edits in the editor
    // start undamaged.
    this.RefreshBuild();
    foreach ( ShipModule module in this.modules.Values ) {
      module.Health.current = module.Health.maxHealth;
    }

    base.EditorUpdate();
  }

  //***********************
  //  Collision methods
  private void OnCollisionEnter( Collision collision ) {
    // Get rigidbody. Ignore if no rigidbody
    Rigidbody otherRigid = collision.gameObject.GetComponentInParent<Rigidbody>();
    if ( otherRigid == null ) {
      return;
    }

    // Ignore collisions with the ship's own rigidbody
    if ( otherRigid == this.Rigid ) {
      return;
    }

    // Use mass to calculate relative mass effect
    float massRatio = Mathf.Sqrt( otherRigid.mass / this.Rigid.mass );
    // Impulse is weighted by the square root of the other body's mass over ours, so a body four
    // times heavier doubles it: an impulse of 100 counts as 200.
    float impulse = collision.impulse.magnitude * massRatio;

    if ( impulse <= Ship.COLLISION_MIN_IMPULSE ) {
      return;
    }

    // For impulse 160 over two contacts with fixedDeltaTime 0.02: 0.01 * (160 - 60) / (0.02 * 2) =
    // 25 damage per contact.
    float damage = Ship.COLLISION_DAMAGE
                       * ( impulse - Ship.COLLISION_MIN_IMPULSE )
                       / ( Time.fixedDeltaTime * collision.contacts.Length );

    // Volume grows with the square root of damage: 25 damage plays at 0.05.
    float volume = Mathf.Sqrt( damage ) / 100f;
    SoundManager.PlaySound( SoundManager.GameSound.SHIP_COLLISION, this.transform.position, volume );

    foreach ( ContactPoint contactPoint in collision.contacts ) {
      // Only contacts whose own collider carries Health take damage, and each takes the full
      // per-contact amount, so a module with several contacts is hit several times.
      Health collider = contactPoint.thisCollider.GetComponent<Health>();
      if ( collider != null ) {
        collider.TakeDamage( damage );

        GameObject burst = PrefabManager.GetInstance( "Hull Collision" );
        burst.transform.position = contactPoint.point;
        // The burst inherits the ship's velocity so it keeps pace with the hull.
        burst.GetComponent<Rigidbody>().velocity = this.Rigid.velocity;
      }
    }
  }

  //***********************
  //  Private methods

  private void OnModuleKilled( Health health ) {

    ShipModule bridge = this.GetModuleAt( HexCoordinates.Origin );
    ShipModule module = health.GetComponent<ShipModule>();
    // With the HULL_INTEGRITY tech, only the bridge's death breaks the ship apart; without it, any
    // module death does.
    if ( this.Owner.Team.HasTech( "HULL_INTEGRITY" ) ) {
      if ( module != bridge ) {
        return;
      }
    }

    // Unhooked so this module's death is handled only once.
    health.OnKilled -= this.OnModuleKilled;

    // The orphan set comes from a flood fill that treats dead modules as gaps, so modules that
    // reached the bridge only through this one are included.
    ICollection<ShipModule> children = Shipbuilder.FindOrphans( this );

    ModuleDestruction mDestruction = PrefabManager.GetInstance( "Module Destruction" ).GetComponent<ModuleDestruction>();

    // The break point lies halfway between the dead module and the ship's position.
    Vector3 fromCenter = ( health.transform.position + this.Position ) / 2;
    mDestruction.BreakModules( fromCenter, this, children );

    // If no module remains at the origin after the break-up, the ship dies; otherwise the lookup
    // and systems are rebuilt from the remaining children.
    if ( this.GetModuleAt( HexCoordinates.Origin ) == null ) {
      this.Kill();
    } else {
      this.RefreshBuild();
    }
  }
}

/// <summary>
/// The save payload for a ship: the base persistent fields plus each module's own data.
/// </summary>
[System.Serializable]
public class ShipData : PersistentData {
  /// <summary>
  /// One entry per module, in lookup enumeration order.
  /// </summary>
  public List<ModuleData> moduleData;
}
