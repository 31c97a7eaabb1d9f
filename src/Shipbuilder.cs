/*
 * Static helpers backed by the single Shipbuilder instance: they map hex coordinates to module
 * positions and neighbours, create modules from a prefab factory, find modules cut off from the
 * bridge, and rebuild a ship from saved data. A rebuild first removes and destroys every existing
 * child module. It then builds and loads each saved module, and finally calls RefreshBuild so the
 * ship's lookup and systems match the new children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class Shipbuilder : Manager<Shipbuilder> {

  public ShipGrid shipGrid;
  public Light shipLight;

  private PrefabFactory moduleFactory = null;

  //***********************
  //  Public properties

  public static PrefabFactory Factory {
    get {
      if ( Manager<Shipbuilder>.Instance.moduleFactory == null ) {
        Manager<Shipbuilder>.Instance.moduleFactory = Manager<Shipbuilder>.Instance.GetComponent<PrefabFactory>();
      }
      return Manager<Shipbuilder>.Instance.moduleFactory;
    }
  }

  public static bool IsGridActive {
    get { return Manager<Shipbuilder>.Instance.shipGrid.gameObject.activeSelf; }
    set { Manager<Shipbuilder>.Instance.shipGrid.gameObject.SetActive( value ); }
  }

  //***********************
  //  Public methods

  public static Vector3 GetModulePosition( HexCoordinates coord, float scale ) {
    ShipGridCell cell = Manager<Shipbuilder>.Instance.shipGrid.GetCell( coord );
    if ( cell == null ) {
      // Throws for coordinates outside the grid instead of returning a zero position.
      throw new Exception( "Cell coordinates out of range" );
    }
    return cell.transform.localPosition * scale;
  }

  public static List<ShipModule> GetNeighbors( Ship ship, HexCoordinates coordinates ) {

    List<ShipModule> neighbors = new List<ShipModule>();
    // Returns every grid neighbour that holds a module on this ship, dead or alive, because
    // GetModuleAt ignores IsAlive.
    foreach ( HexCoordinates neighbor in Manager<Shipbuilder>.Instance.shipGrid.GetNeighbors( coordinates ) ) {

      ShipModule module = ship.GetModuleAt( neighbor );

      if ( module != null ) {
        neighbors.Add( module );
      }
    }
    return neighbors;
  }

  public static ShipModule BuildModule( Ship ship, string moduleName, HexCoordinates coord ) {

    ShipModule module = Factory.GetInstance( moduleName ).GetComponent<ShipModule>();
    if ( module == null ) {
      Debug.LogWarning( "Unable to instance '" + moduleName + "'" );
    }

    module.name = moduleName;
    // The module is placed under the ship's container but enters the ship's lookup only when
    // RefreshBuild next scans the children.
    ship.AddModule( module, coord );

    return module;
  }

  // Returns a collection of modules not connected to the "bridge".
  public static ICollection<ShipModule> FindOrphans( Ship ship ) {

    List<ShipModule> orphans = new List<ShipModule>();

    HashSet<HexCoordinates> connected = new HashSet<HexCoordinates>();
    // Fills outward from the origin using HasModuleAt as the test, which is false for empty cells
    // and dead modules; any module whose coordinates are outside the filled set is returned, dead
    // ones included.
    Manager<Shipbuilder>.Instance.shipGrid.FloodFill( HexCoordinates.Origin,
                                                      connected,
                                                      ship.HasModuleAt );

    foreach ( ShipModule m in ship.Modules ) {
      if ( !connected.Contains( m.coordinates ) ) {
        orphans.Add( m );
      }
    }

    return orphans;
  }

  public static void BuildShipFromData( Ship ship, ShipData data ) {

    // First, clear out the faux modules, returning them to the pool.
    while ( ship.moduleContainer.childCount > 0 ) {

      // Record a reference to the child transform
      Transform child = ship.moduleContainer.GetChild( 0 );
      // The loop always takes child 0 and still ends, because ReturnModuleInstance unparents each
      // child; RemoveModule alone leaves the child in the container.
      ShipModule module = child.GetComponent<ShipModule>();

      // Free the child, changing the child index in doing so.
      ship.RemoveModule( module );

      // Return to the pool.

      ReturnModuleInstance( module );
    }

    // Then, load the blueprint modules
    foreach ( ModuleData mData in data.moduleData ) {

      ShipModule module = BuildModule( ship, mData.prefabName, mData.position );

      module.LoadFromData( mData );
    }

    // Needed because BuildModule does not add modules to the ship's lookup; this also recomputes
    // mass and refreshes the systems.
    ship.RefreshBuild();
  }

  public static void ReturnModuleInstance( ShipModule module ) {
    module.transform.parent = null;

    // Outside play mode the editor cannot use deferred Destroy, so DestroyImmediate is used there.
    if ( Application.isPlaying ) {
      GameObject.Destroy( module.gameObject );
    } else {
      GameObject.DestroyImmediate( module.gameObject );
    }

    return;
  }

  //***********************
  //  MonoBehaviour methods

  private void Awake() {
    // Caches the factory; the Factory property also fetches it lazily if it is read before Awake.
    moduleFactory = this.GetComponent<PrefabFactory>();
  }

  private void Start() {
    Shipbuilder.IsGridActive = false;
  }

  public override void Init() {
  }
}
