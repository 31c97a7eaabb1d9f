using System;
using UnityEngine;

public class MissileSystem : ShipSystem<MissileModule> {
  public float FireRate {
    // Shots per second; each missile module adds 1.25.
    get { return this.ModuleCount * 1.25f; }
  }
  public float Damage {
    get { return this.Ship.Stats.GetStatValue( Stat.MISSILES_DAMAGE ); }
  }
  public float Range {
    get { return this.Ship.Stats.GetStatValue( Stat.MISSILES_RANGE ); }
  }

  public int MaxMissiles {
    get { return this.Ship.Stats.GetStatValue( Stat.MISSILES_MAX ); }
  }
  public float FabricationEnergy {
    get { return 20; }
  }
  public bool IsReadyToFire {
    get {
      if ( this.FireRate == 0 ) {
        return false;
      }

      if ( this.Ship.Resources.Missiles < 1 ) {
        return false;
      }

      // Charge must pass one firing interval. Example: two modules give 2.5 per second, so 0.4
      // seconds.
      return this.fireCharge > ( 1f / this.FireRate );
    }
  }

  private float fireCharge = 0;
  private int fireIndex = 0;
  private float fabricationCharge = 0;

  private void Update() {
    this.FabricateMissiles();

    if ( this.FireRate == 0 ) {
      return;
    }
    if ( this.fireCharge < ( 1f / this.FireRate ) ) {
      this.fireCharge += Time.deltaTime;
    }
  }

  public Missile Fire( Health target ) {
    if ( !this.IsReadyToFire ) { return null; }

    // Roundabout the fire indexes if past end of array
    if ( this.fireIndex >= this.modules.Count ) {
      this.fireIndex = 0;
    }

    MissileModule module = this.modules[this.fireIndex];
    Missile missile = module.Fire( target );
    this.fireIndex++;

    // Subtracting rather than resetting keeps any extra charge toward the next shot.
    this.fireCharge -= ( 1f / this.FireRate );

    missile.range = this.Range;
    missile.damage = this.Damage;

    // LOGISTICS
    this.Ship.Resources.Missiles--;

    return missile;
  }

  private void FabricateMissiles() {
    // Halt fabricate if at max
    if ( this.Ship.Resources.Missiles >= this.Ship.Stats.GetStatValue( Stat.MISSILES_MAX ) ) {
      return;
    }

    // Halt fabricate if below reserve threshold
    if ( this.Ship.Reactor.EnergyPercent < 0.25f ) {
      return;
    }

    // Contribution from each module is some fraction per second
    float fabRate = 0;
    foreach ( MissileModule missileModule in this.modules ) {
      fabRate += ( 1f / missileModule.fabricationTime ) * missileModule.Efficacy;
    }

    // Visualize fabrication as rate of missiles per second, multiplied by
    // energy consumption rate.
    float percentTick = fabRate * Time.deltaTime;
    // Each whole missile costs FabricationEnergy, paid out in fractions as it is made.
    float energyNeeded = this.FabricationEnergy * percentTick;

    // Check for energy available
    if ( this.Ship.Reactor.Energy < energyNeeded ) {
      return;
    }

    // Take energy
    this.Ship.Reactor.DrawEnergy( energyNeeded );

    // If at least one second of fabrication... make missile
    fabricationCharge += percentTick;

    // At most one missile per frame; the remainder carries over.
    if ( fabricationCharge > 1 ) {
      this.Ship.Resources.Missiles++;
      fabricationCharge--;
    }
  }
}
