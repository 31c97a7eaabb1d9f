/*
 * Places enemy ships at fixed points and drives the game scene frame by frame to check missiles,
 * fighter waves, drone leader chains and enemy AI scoring. Each test starts with Sim.Started,
 * because Move and Park look up ships through Sim.Enemy on that scene. Tests read outcomes from
 * scene state and from AudioSource.Played, which is cleared just before the action whose sounds
 * are counted. Point sets the shared Input.mousePosition that right-click locking reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

using Object = UnityEngine.Object;

// Missiles, fighters and drones, enemy AI, played on the start's game scene.
public class DroneTests
{
    // An enemy moved to a place at rest, facing -Z (toward the player's start); parked ones also lose
    // their AI, and with it their engines.
    static Ship Move(string name, Vector3 at, bool park = false)
    {
        // Impulses are cleared as well as the rigidbody velocities, so the ship is at rest whether
        // or not its AI stays on.
        var ship = Sim.Enemy(name);
        ship.AI.enabled = !park;
        ship.Engines.ThrustImpulse = ship.Engines.TurnImpulse = 0;
        ship.Rigid.velocity = ship.Rigid.angularVelocity = Vector3.zero;
        ship.transform.position = at;
        // A yaw of 180 degrees turns the ship's forward from +Z to -Z.
        ship.transform.rotation = Quaternion.Euler(0, 180, 0);
        return ship;
    }

    /// <summary>
    /// Move with park set: the AI is switched off, so the ship stays where it is put.
    /// </summary>
    static Ship Park(string name, Vector3 at) { return Move(name, at, true); }

    static void Point(Vector3 world)
    {
        // WorldToScreenPoint puts the camera distance in z. Real pointer input has z 0, so only x
        // and y are kept.
        var screen = Camera.main.WorldToScreenPoint(world);
        Input.mousePosition = new Vector3(screen.x, screen.y, 0);
    }

    /// <summary>
    /// Searched again on each call. FindObjectsOfType skips inactive objects, so fighters that are
    /// pooled (deactivated) drop out of the list.
    /// </summary>
    static List<Fighter> Fighters() { return Object.FindObjectsOfType(typeof(Fighter)).Cast<Fighter>().ToList(); }

    /// <summary>
    /// Current health summed over every module. Comparing it before and after shows whether any
    /// shot landed, wherever it struck.
    /// </summary>
    static float Hull(Ship ship) { return ship.Modules.Sum(m => m.Health.current); }

    [Fact]
    public void Missiles_BayFabricatesToMax_TabAndRightClickLock_SpaceFiresAtLockedBridge()
    {
        var player = Sim.Started();
        var raider = Park("Raider", new Vector3(-40, 0, 50));
        var scout = Park("Scout", new Vector3(30, 0, 100));
        Park("Carrier", new Vector3(200, 0, 300)); // out of missile range
        var input = Object.FindObjectOfType<InputController>();
        player.Modules.OfType<MissileModule>().Single().fabricationTime = 2; // half a missile a second
        player.Reactor._energy = 100;

        // Seven seconds at half a missile a second is room for more than two missiles, so a count
        // held at MaxMissiles shows fabrication stops at the cap.
        Sim.Seconds(7);
        Assert.Equal(player.Missiles.MaxMissiles, player.Resources.Missiles); // 2 made, then no more
        // Production stat is per 100, hence the division. With a stat of 500, say: 100 + 7 × 5 − 2
        // × 20 = 95, give or take 1.
        float energy = 100 + 7 * player.Stats.GetStatValue(Stat.ENERGY_PRODUCTION_100) / 100f - 2 * 20; // 20 a missile
        Assert.InRange(player.Reactor.Energy, energy - 1, energy + 1);

        // Cleared so the count below holds only the two lock sounds, one from Tab and one from the
        // right-click.
        AudioSource.Played.Clear();
        Sim.Press(KeyCode.Tab);
        Assert.Same(raider, input.MissileLock); // the nearest in range
        Point(scout.Position);
        Sim.Press(KeyCode.Mouse1);
        Assert.Same(scout, input.MissileLock);
        Assert.Equal(2, AudioSource.Played.Count(s => s == "UI MISSILE_LOCK"));

        // The missile is aimed at the bridge's Health, so that module's loss shows the blast
        // landed.
        float bridge = scout.Bridge.Health.current;
        Sim.Press(KeyCode.Space);
        var missile = Object.FindObjectOfType<Missile>();
        Assert.Same(scout.Bridge.Health, missile.Target);
        // One below the cap after one launch, which puts the cap at four.
        Assert.Equal(3, player.Resources.Missiles);
        Sim.Seconds(3);
        Assert.Contains("MISSILE_BLAST", AudioSource.Played);
        Assert.True(scout.Bridge.Health.current < bridge - 10, "bridge " + scout.Bridge.Health.current);
        Assert.False(missile.gameObject.activeSelf); // back in its pool

        Point(new Vector3(-100, 0, -50)); // empty space clears the lock
        Sim.Press(KeyCode.Mouse1);
        Assert.Null(input.MissileLock);
    }

    [Fact]
    public void Fighters_WaveLaunchesOneByOneInLeaderChain_FiresAtTarget_KilledReturnToPool_ThenNextWave()
    {
        var player = Sim.Started();
        // The raider and scout are put far off, so the carrier is the only ship near the player.
        Park("Raider", new Vector3(-300, 0, 0)); Park("Scout", new Vector3(-300, 0, 100));
        var carrier = Park("Carrier", new Vector3(0, 0, 80)); // facing the player
        var bay = carrier.Modules.OfType<FighterModule>().Single();
        float hull = Hull(player);

        Assert.True(carrier.Fighters.LaunchWave(player));
        var wave = new List<Fighter>();
        var launched = new List<float>();
        // 4 × 60 frames. Every fighter is recorded in the frame it first appears, so wave[i] and
        // launched[i] pair up in launch order.
        for (int i = 0; i < 4 * 60; i++)
        {
            Engine.Frame();
            foreach (var f in Fighters().Where(f => !wave.Contains(f))) { wave.Add(f); launched.Add(Time.time); }
        }

        Assert.True(wave.Count >= 2, "wave of " + wave.Count);
        Assert.Null(wave[0].Drone.Leader);
        for (int i = 1; i < wave.Count; i++)
        {
            Assert.Same(wave[i - 1].Drone, wave[i].Drone.Leader);
            // Launches are one launchRate period apart: a rate of 2 gives gaps of 0.5 to 0.55 s.
            Assert.InRange(launched[i] - launched[i - 1], 1 / bay.launchRate, 1 / bay.launchRate + 0.05f);
        }
        // Min, because the wave can outnumber the formation slots.
        for (int i = 0; i < Math.Min(wave.Count, bay.formationPositions.Count); i++)
            Assert.Equal(bay.formationPositions[i], wave[i].Drone.formationPosition);
        Assert.All(wave, f => Assert.Same(player.transform, f.Drone.Target));
        Assert.True(Hull(player) < hull - 5, "hull " + Hull(player) + " from " + hull); // their shots hit

        Assert.False(carrier.Fighters.LaunchWave(player)); // the wave is still out
        // All but one are killed: the bay is not ready while any fighter of its wave is still out.
        foreach (var f in wave.Take(wave.Count - 1)) f.Health.Kill();
        Sim.Seconds(0.5f);
        Assert.False(bay.WaveReady);
        wave.Last().Health.Kill();
        Sim.Seconds(0.5f);
        Assert.All(wave, f => Assert.False(f == null || f.gameObject.activeSelf)); // pooled, not destroyed
        Assert.True(bay.WaveReady);
        Assert.True(carrier.Fighters.LaunchWave(player));
    }

    [Fact]
    public void EnemyAi_AttacksAtItsDistance_WithTurretsMissilesAndFighters()
    {
        var player = Sim.Started();
        var raider = Move("Raider", new Vector3(0, 0, 20)); // too close
        var scout = Move("Scout", new Vector3(-60, 0, 110));
        var carrier = Move("Carrier", new Vector3(60, 0, 70));
        // Max and current are both raised, so the player's ship is not counted as damaged from the
        // start.
        foreach (var m in player.Modules) m.Health.maxHealth = m.Health.current = 1000; // it outlasts them
        player.Rigid.constraints = RigidbodyConstraints.FreezeAll; // and is not shoved by fighters
        float hull = Hull(player);
        AudioSource.Played.Clear();

        Sim.Seconds(10);

        float distance = Vector3.Distance(raider.Position, player.Position); // it backed off into its band
        Assert.InRange(distance, raider.AI.attackDistanceMin, raider.AI.attackDistanceIdeal);
        Assert.Contains("TURRET_FIRE", AudioSource.Played);
        Assert.Contains("MISSILE_LAUNCH", AudioSource.Played);
        Assert.Contains(Fighters(), f => f.Owner.teamId == TeamId.LEGION);
        // The timer is below fighterWaveDelay, so it was reset during the ten seconds.
        Assert.InRange(carrier.AI.fighterWaveTimer, 0, carrier.AI.fighterWaveDelay); // restarted by the wave
        Assert.True(Hull(player) < hull);
    }

    [Fact]
    public void EnemyAi_StateGoesThroughF6F7_ThenFarFromHomeItFliesToItsNextWaypointAndStepsOn()
    {
        Sim.Started();
        Sim.Enemy("Carrier").AI.aggression = 2.5f;
        // F6 writes the save that is read back below, and F7 loads it.
        Sim.Press(KeyCode.F6);
        var saved = (AIData)GameManager.GameData.GetSectorData("sector_alpha_0_0").persistents
            .Single(p => p.name == "Carrier").componentData.Single(c => c.componentType == "ShipAI").data;
        Assert.Equal(new[] { "Waypoint A::sector_alpha_0_0::1", "Waypoint B::sector_alpha_0_0::1" }, saved.waypoints);
        Assert.Equal(2.5f, saved.aggression);

        // Changed before loading, so a 2.5 after F7 can only come from the save.
        Sim.Enemy("Carrier").AI.aggression = 1;
        Sim.Press(KeyCode.F7);
        var carrier = Sim.Enemy("Carrier"); // rebuilt from the save
        Assert.Equal(2.5f, carrier.AI.aggression);
        Assert.Equal(saved.waypoints, ((AIData)carrier.AI.GetSaveData()).waypoints);

        Park("Raider", new Vector3(-300, 0, -300)); Park("Scout", new Vector3(-300, 0, -200));
        var a = GameWorld.GetPersistent(saved.waypoints[0]).Position;
        var b = GameWorld.GetPersistent(saved.waypoints[1]).Position;
        Sim.Frames(3);
        Assert.Equal(b, carrier.AI.HomePosition); // home at its start on waypoint A, so it steps on to B
        float homesick = 0;
        // Capped at 40 s. The loop stops in the frame HomePosition leaves b, i.e. when the carrier
        // counts as arrived.
        for (int i = 0; i < 40 * 60 && carrier.AI.HomePosition == b; i++)
        {
            Engine.Frame();
            homesick = Math.Max(homesick, carrier.AI.Homesickness);
        }

        Assert.Equal(a, carrier.AI.HomePosition); // arrived at B, and wrapped round to A
        Assert.InRange(Vector3.Distance(carrier.Position, b), 0, carrier.AI.homeDistance);
        Assert.Equal(0, carrier.AI.Homesickness);
        // Homesickness built up on the way and was reset on arrival.
        Assert.True(homesick > 5, "homesick " + homesick);
    }

    // ---- rules

    [Fact]
    public void MissileLock_TabStepsNearestToFarthest_WrapsToNearest_NotWithinPoint2s()
    {
        Sim.Started();
        var carrier = Park("Carrier", new Vector3(0, 0, 40));
        var raider = Park("Raider", new Vector3(-60, 0, 60)); // 85 off
        var scout = Park("Scout", new Vector3(80, 0, 90)); // 120 off
        var input = Object.FindObjectOfType<InputController>();

        Sim.Press(KeyCode.Tab);
        Assert.Same(carrier, input.MissileLock);
        Sim.Press(KeyCode.Tab); // too soon after the last change
        Assert.Same(carrier, input.MissileLock);
        // The 0.25 s waits get past the 0.2 s guard. After the carrier (nearest), locks step to
        // the raider (85) and the scout (120), then wrap back to the carrier.
        foreach (var next in new[] { raider, scout, carrier })
        {
            Sim.Seconds(0.25f);
            Sim.Press(KeyCode.Tab);
            Assert.Same(next, input.MissileLock);
        }
    }

    [Theory]
    [InlineData(0.5f, true)]
    [InlineData(1.0f, false)]
    public void Missile_TriggerHitOnEnemy_DetonatesOnlyOnceArmedAfter075s(float age, bool survives)
    {
        var player = Sim.Started();
        var scout = Park("Scout", new Vector3(0, 0, 140)); // its target, far ahead
        var raider = Park("Raider", new Vector3(-60, 0, 40)); // a bystander it is put onto
        Sim.Seconds(0.5f); // the bay's fire charge
        AudioSource.Played.Clear();
        // The scout is the missile's target. Only its position is moved below, onto a different
        // enemy.
        var missile = player.Missiles.Fire(scout.Bridge.Health);
        Sim.Seconds(age);

        var module = raider.GetModuleAt(new HexCoordinates(-1, 0));
        // Placed half a unit short of the module along its own heading, so its trigger meets the
        // module's collider in the next frames.
        missile.transform.position = module.transform.position - missile.transform.forward * 0.5f;
        Sim.Frames(3);

        // At 0.5 s it is not armed yet and survives the touch. At 1.0 s it is past 0.75 s and
        // detonates.
        Assert.Equal(survives, missile.Health.current > 0);
        Assert.Equal(survives, !AudioSource.Played.Contains("MISSILE_BLAST"));
    }

    [Fact]
    public void Missile_PastRangeOverSpeed_DiesUnarmed_WithoutBlast_BackToPool()
    {
        var player = Sim.Started();
        Park("Raider", new Vector3(-300, 0, 0));
        var scout = Park("Scout", new Vector3(0, 0, 400)); // beyond missile range
        Sim.Seconds(0.5f); // the bay's fire charge
        AudioSource.Played.Clear();
        var missile = player.Missiles.Fire(scout.Bridge.Health);
        // Flight time at full speed: 150 / 40 = 3.75 s. The checks below fall 0.1 s either side of
        // it.
        float life = missile.range / missile.Drone.speed; // 150 / 40

        Sim.Seconds(life - 0.1f);
        Assert.True(missile.Health.current > 0);
        Sim.Seconds(0.2f);
        // Once past its range it has died with zero health, but the asserts that follow show it
        // made no blast.
        Assert.Equal(0, missile.Health.current);
        Sim.Seconds(0.3f);
        Assert.False(missile.gameObject.activeSelf);
        Assert.DoesNotContain("MISSILE_BLAST", AudioSource.Played);
    }

    [Theory]
    [InlineData(0f, 50f)]      // full at the centre
    [InlineData(4f, 32.32f)]   // 50 * (1 - 0.5^1.5)
    [InlineData(7f, 9.08f)]    // 50 * (1 - 0.875^1.5)
    [InlineData(8.3f, 0f)]     // its collider reaches into the radius, its centre does not
    public void Blast_DamageFallsOffWithDistance_NoneOutsideRadius(float distance, float damage)
    {
        Sim.Started();
        var bridge = Park("Raider", new Vector3(0, 0, 100)).Bridge.Health;
        // With no armour the loss equals the blast's raw damage.
        bridge.armorRating = 0;
        var blast = PrefabManager.GetInstance("Missile Blast").GetComponent<AOEBurst>();
        blast.maxDamage = 50;
        // Expected values fit maxDamage × (1 − (d / 8)^1.5). At d = 4: 0.5^1.5 ≈ 0.354, leaving 50
        // × 0.646 ≈ 32.32. Past 8 the bridge's centre is outside the radius.
        blast.transform.position = bridge.transform.position + Vector3.right * distance;
        float before = bridge.current;

        Sim.Frames(5); // past its 0.05 s delay

        Assert.InRange(before - bridge.current, damage - 0.1f, damage + 0.01f); // less a few frames' repair
    }

    [Theory]
    [InlineData(100f, 4)]
    [InlineData(55f, 2)] // 4 × 0.55 rounds to 2
    public void FighterWave_IsMaxFightersStrong_FewerFromADamagedBay(float bayHealth, int size)
    {
        var player = Sim.Started();
        Park("Raider", new Vector3(-300, 0, 0)); Park("Scout", new Vector3(-300, 0, 100));
        var carrier = Park("Carrier", new Vector3(0, 0, 120));
        var bay = carrier.Modules.OfType<FighterModule>().Single();
        // Set as a raw health value: 55 gives MaxFighters 2, as in the inline data.
        bay.Health.current = bayHealth;
        Assert.Equal(size, bay.MaxFighters);

        carrier.Fighters.LaunchWave(player);
        // Four seconds leaves time for every fighter of the wave to launch.
        Sim.Seconds(4);

        Assert.Equal(size, Fighters().Count);
    }

    /// <summary>
    /// A new fighter instance from the pool on each call.
    /// </summary>
    static Drone NewFighter() { return PrefabManager.GetInstance("Fighter").GetComponent<Drone>(); }

    [Fact]
    public void DroneLeader_RefusesItself_AndALeaderWhoseChainLeadsBackToIt()
    {
        Sim.Started();
        var drone = NewFighter();

        // Sim.Log collects what is logged while the assignment runs. The refused value is not
        // stored.
        var log = Sim.Log(() => drone.Leader = drone);

        Assert.Null(drone.Leader);
        Assert.Contains("Drone cannot lead itself", log);

        var follower = NewFighter();
        // follower → drone is allowed. Making drone follow follower would close a loop, so it is
        // refused.
        follower.Leader = drone;
        log = Sim.Log(() => drone.Leader = follower);
        Assert.Null(drone.Leader);
        Assert.Contains("circlular leader reference", log);
        // Head walks up the leader chain. The refused change leaves drone at the top.
        Assert.Same(drone, follower.Head);
    }

    [Theory]
    [InlineData(20, true)]
    [InlineData(21, false)]
    public void DroneLeader_RefusedWhenChainAboveWouldBeLongerThan20(int chain, bool accepted)
    {
        Sim.Started();
        var drones = Enumerable.Range(0, chain).Select(_ => NewFighter()).ToList();
        // Each drones[i] follows drones[i + 1], so other's chain is drones[0] up to drones[chain -
        // 1]: 20 is accepted, 21 is one too many.
        for (int i = chain - 2; i >= 0; i--) drones[i].Leader = drones[i + 1]; // drones[0] heads a chain of `chain`
        var other = NewFighter();

        var log = Sim.Log(() => other.Leader = drones[0]);

        Assert.Same(accepted ? drones[0] : null, other.Leader);
        // An over-long chain is refused with the same message as a loop.
        Assert.Equal(!accepted, log.Contains("circlular leader reference"));
    }

    // A fighter facing the player's ship down its line of modules: one shot however many it sees.
    [Fact]
    public void Fighter_FiresOneShotAtATime_ThoughItsRayCrossesSeveralEnemyModules()
    {
        var player = Sim.Started();
        CombatTests.Calm();
        var fighter = PrefabManager.GetInstance("Fighter").GetComponent<Fighter>();
        fighter.Owner.teamId = TeamId.LEGION;
        // A fire rate this high means the rate is not what keeps a frame to one shot.
        fighter.fireRate = 1000;
        int shots = 0;
        for (int i = 0; i < 3; i++)
        {
            // Reset before every frame, so the fighter's own movement cannot take its ray off the
            // modules.
            fighter.transform.position = player.Position + new Vector3(0, 0, 15);
            fighter.transform.rotation = Quaternion.Euler(0, 180, 0);
            var before = CombatTests.All<Projectile>().Length;
            Engine.Frame();
            // The most new projectiles seen in any single frame.
            shots = Math.Max(shots, CombatTests.All<Projectile>().Length - before);
        }

        Assert.Equal(1, shots);
    }

    // Two bays on the carrier, sent at a friend so nobody is shot: the round robin passes over the
    // bay whose wave is still out, to the one that is ready.
    [Fact]
    public void FighterWave_GoesToTheReadyBay()
    {
        Sim.Started();
        var friend = Park("Raider", new Vector3(-300, 0, 0)); Park("Scout", new Vector3(-300, 0, 100));
        var carrier = Park("Carrier", new Vector3(0, 0, 120));
        // Adding and refreshing gives the carrier two bays, which the WavesReady counts below rely
        // on.
        Shipbuilder.BuildModule(carrier, "Fighter Bay", new HexCoordinates(0, 2));
        carrier.RefreshBuild();
        Assert.True(carrier.Fighters.LaunchWave(friend));
        Sim.Seconds(2.5f);
        var firstWave = Fighters();
        Assert.True(carrier.Fighters.LaunchWave(friend));
        Sim.Seconds(2.5f);
        // Only the second wave is killed, so exactly one bay gets its wave back.
        foreach (var f in Fighters().Except(firstWave)) f.Health.Kill();
        Sim.Seconds(0.5f);
        Assert.Equal(1, carrier.Fighters.WavesReady);

        // This launch goes to the ready bay, leaving none ready.
        Assert.True(carrier.Fighters.LaunchWave(friend));
        Sim.Seconds(1);
        Assert.Equal(0, carrier.Fighters.WavesReady);
    }

    [Theory]
    [InlineData(0f, 125f, 1f, 0.5f)]    // home and ship both 125 of the 250 threat distance off
    [InlineData(300f, 250f, 2f, 0.8f)]  // far from home, 50 from the ship; aggression doubles it
    [InlineData(0f, 300f, 1f, 0f)]      // beyond threat distance of both
    public void AttackCommand_ScoresMeanProximityToHomeAndShip_TimesAggression(float shipX, float targetX, float aggression, float value)
    {
        var player = Sim.Started();
        // Home is read from the scout's AI before Park moves the ship, so offsets are from its
        // true home.
        var home = Sim.Enemy("Scout").AI.HomePosition;
        var ai = Park("Scout", home + new Vector3(shipX, 0, 0)).AI;
        ai.aggression = aggression;
        player.transform.position = home + new Vector3(targetX, 0, 0);

        // Proximity is 1 − d / 250, never below 0. Second row: home 250 off gives 0, ship 50 off
        // gives 0.8; their mean 0.4 × aggression 2 = 0.8.
        Assert.Equal(value, new AttackCommand(ai, player).CommandValue, 3);
    }

    [Fact]
    public void AttackCommand_MissingTargetScoresMinus1_HomeCommandScoresHomesickMinutesTimesHomebias()
    {
        Sim.Started();
        var raider = Park("Raider", new Vector3(-300, 0, 0));
        var ai = Sim.Enemy("Scout").AI;
        // Move keeps its AI on, so homesickness keeps growing while the ship is away from home.
        Move("Scout", ai.HomePosition + new Vector3(200, 0, 0)); // far from home
        ai.homebias = 2;
        // The command below is built on a destroyed ship, which must score −1.
        Object.Destroy(raider.gameObject);
        Sim.Seconds(3);

        Assert.Equal(-1f, new AttackCommand(ai, raider).CommandValue);
        Assert.True(ai.Homesickness > 2.5f, "homesick " + ai.Homesickness);
        // Homesickness is divided by 60 (minutes) and multiplied by homebias 2.
        Assert.Equal(ai.Homesickness / 60 * 2, new HomeCommand(ai).CommandValue, 4);
    }
}
