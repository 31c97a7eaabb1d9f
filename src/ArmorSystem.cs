using System.Collections.Generic;

public class ArmorSystem : ShipSystem<ArmorModule> {

  //***********************
  //  Public methods

  public override void RefreshModules( ICollection<ShipModule> moduleValues ) {
    this.modules.Clear();

    // Every module is reset to the ship-wide base first, so the neighbor bonuses below do not pile
    // up across refreshes.
    int boost = this.Ship.Stats.GetStatValue( Stat.ARMOR );

    // Apply base boost to all modules on ship first.
    foreach ( ShipModule module in moduleValues ) {
      module.Health.armorRating = boost;

      if ( module is ArmorModule ) {
        this.modules.Add( ( ArmorModule ) module );
      }
    }

    // Then, iterate the armor modules and apply to neighbors.
    foreach ( ArmorModule armor in modules ) {
      foreach ( ShipModule neighbor in Shipbuilder.GetNeighbors( this.Ship, armor.coordinates ) ) {
        // Bonuses stack: a module touching two armor modules gets both ratings.
        neighbor.Health.armorRating += armor.armorRating;
      }
    }
  }
}
