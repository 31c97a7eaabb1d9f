/*
 * Update recounts, once per frame, the fighter modules whose wave is ready, and LaunchWave uses
 * that count as its gate. LaunchWave then cycles through the modules from a persistent index, so
 * successive launches spread across modules.
 */
using System;
using UnityEngine;

public class FighterSystem : ShipSystem<FighterModule> {
  private int _wavesReady = 0;
  public int WavesReady {
    get { return this._wavesReady; }
  }

  private int moduleIndex = 0;

  private void Update() {

    this._wavesReady = 0;

    foreach ( FighterModule module in this.modules ) {
      if ( module.WaveReady ) {
        this._wavesReady++;
      }
    }
  }

  public bool LaunchWave( Ship target ) {

    if ( this.WavesReady > 0 ) {
      // Round-robin across modules, passing over those whose wave isn't ready.
      for ( int i = 0; i < this.modules.Count; i++ ) {
        // Wrapping here also covers a module list that shrank since the last call.
        if ( this.moduleIndex >= this.modules.Count ) {
          this.moduleIndex = 0;
        }

        FighterModule module = this.modules[moduleIndex];
        this.moduleIndex++;
        if ( module.WaveReady ) {
          module.LaunchWave( target );
          return true;
        }
      }
    }
    return false;
  }
}
