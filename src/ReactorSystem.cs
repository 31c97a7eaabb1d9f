/*
 * Energy refills each frame at one hundredth of the production stat per second and is capped at
 * the reserves stat; a production stat of 250 gives 2.5 per second. Other systems spend it through
 * DrawEnergy, which subtracts the full amount and logs an error if the result falls below zero.
 */
using UnityEngine;

public class ReactorSystem : ShipSystem<ReactorModule> {

  public float _energy;
  public float Energy {
    get { return this._energy; }
  }
  public float MaxEnergy {
    get {
      return this.Ship.Stats.GetStatValue( Stat.ENERGY_RESERVES );
    }
  }
  public float EnergyPercent {
    get { return this._energy / this.Ship.Stats.GetStatValue( Stat.ENERGY_RESERVES ); }
  }

  private void Update() {

    float topoff = this.Ship.Stats.GetStatValue( Stat.ENERGY_PRODUCTION_100 ) * .01f;
    this._energy += topoff * Time.deltaTime;

    // Cut off overflows
    if ( _energy > MaxEnergy ) {
      _energy = MaxEnergy;
    }
  }

  public void DrawEnergy( float amount ) {
    this._energy -= amount;
    if ( this._energy < 0 ) {
      Debug.LogError( "Energy overdraw" );
    }
  }
}
