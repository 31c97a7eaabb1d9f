/*
 * Player-owned ships scan each frame for colliders on the "Drop" layer within the ship's
 * pickup-range stat. Each drop found gets a tractor beam instance linked to this ship and that
 * drop, with reach two units beyond the range. The drop's collider is then disabled, so later
 * scans no longer return it. Whether a ship can pick up is fixed once in Awake from the owner's
 * team.
 */
using UnityEngine;

public class CargoSystem : ShipSystem<CargoModule> {

  public float PickUpDistance {
    get { return this.Ship.Stats.GetStatValue( Stat.DROP_PICKUP_RANGE ); }
  }

  public bool canPickUp;
  public LayerMask dropMask;

  /// <summary>
  /// Reused every frame so the overlap query allocates nothing; colliders beyond the sixteenth in
  /// one query are not returned that frame.
  /// </summary>
  private Collider[] colliderBuffer = new Collider[16];

  //****************
  //  Monobehaviours

  private void Awake() {
    this.dropMask = LayerMask.GetMask( "Drop" );

    if ( this.Ship.Owner.teamId == TeamId.PLAYER ) {
      this.canPickUp = true;
    } else {
      this.canPickUp = false;
    }
  }

  private void Update() {

    if ( this.canPickUp ) {
      int count = Physics.OverlapSphereNonAlloc( this.Ship.Position,
                                      PickUpDistance,
                                      this.colliderBuffer,
                                      this.dropMask );

      if ( count > 0 ) {

        for ( int i = 0 ; i < count ; ++i ) {
          Drop drop = this.colliderBuffer[i].GetComponent<Drop>();
          if ( drop != null ) {

            // Make the tractorbeam visual effect
            GameObject tBeamInstance = PrefabManager.GetInstance( "Tractor Beam" );
            TractorBeam tBeam = tBeamInstance.GetComponent<TractorBeam>();
            tBeam.maxDistance = PickUpDistance + 2;
            tBeam.ship = this.Ship;
            tBeam.drop = drop;

            drop.Collider.enabled = false;
          }
        }
        Debug.Log( "Pickup detected" );
      }
    }
  }
}
