/*
 * Plays the full game scene through Sim's frame loop and simulated input, checking what a player
 * sees: the start sequence, flight, camera, HUD, quick save and load, death and respawn, developer
 * keys and the sound pool. Further classes use the same running scene to test ship systems:
 * orphaned modules, armour, stat layering, turbo thrust and reactor refill. Each test builds its
 * own scene, since Sim.Build resets the static game state first. Sim.Started runs one second, so
 * the ship it returns is the one rebuilt by the start's quick save and load; the start test
 * instead steps single frames to see the first-spawned ship.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

using Object = UnityEngine.Object;

// The start, played on the game scene the start program builds.
public class StartTests
{
    [Fact]
    public void Start_SpawnsAtSectorStart_ThenRebuildsFromQuickSave_AndTutorialFadesOnInput()
    {
        var scene = Sim.Build();
        // Set before the first frame so the first spawn uses this position.
        scene.startSector.playerStart = new Vector3(40, 0, -25);

        Sim.Frames(1);
        var spawned = Player.PlayerShip;
        Assert.True(Vector3.Distance(scene.startSector.playerStart, spawned.transform.position) < 0.01f);
        // The layout is kept as sorted "coordinates name" strings so the comparison after loading
        // ignores module order and object identity.
        var layout = spawned.Modules.Select(m => m.coordinates + " " + m.name).OrderBy(s => s).ToList();
        var spawnedModules = spawned.Modules.ToList();

        Sim.Seconds(1); // the quick save and load run at 0.4 s
        var ship = Player.PlayerShip;
        // The load replaced the ship object rather than moving the spawned one.
        Assert.NotSame(spawned, ship);
        Assert.Contains(ship, GameWorld.Ships);
        Assert.True(Vector3.Distance(scene.startSector.playerStart, ship.transform.position) < 0.01f);
        // The layout is the same, but every module is a new object whose name is one of the module
        // factory's prefabs, so the loaded ship was rebuilt from the factory.
        Assert.Equal(layout, ship.Modules.Select(m => m.coordinates + " " + m.name).OrderBy(s => s).ToList());
        var factoryNames = scene.moduleFactory.prefabs.Select(p => p.name).ToList();
        Assert.All(ship.Modules, m =>
        {
            Assert.Contains(m.name, factoryNames);
            Assert.DoesNotContain(m, spawnedModules);
        });

        // Dictionary equality checks names, positions and the absence of extra children: a 3×3
        // block of sectors spaced 4000 apart around sector 0_0.
        var sectors = new Dictionary<string, Vector3>();
        foreach (Transform child in scene.world.transform) sectors[child.name] = child.position;
        var expected = new Dictionary<string, Vector3>();
        for (int x = -1; x <= 1; x++)
            for (int z = -1; z <= 1; z++)
                expected["sector_alpha_" + x + "_" + z] = new Vector3(4000 * x, 0, 4000 * z);
        Assert.Equal(expected, sectors);

        // No input yet: the tutorial stays; a key starts a one-second fade.
        var tutorial = UIManager.Instance.tutorialScreen;
        Assert.Equal(1f, tutorial.alpha);
        // Press holds the key for one frame. Halfway through the one-second fade the alpha should
        // be near 0.5, and after 1.1 s it must be fully zero.
        Sim.Press(KeyCode.E);
        Sim.Seconds(0.5f);
        Assert.InRange(tutorial.alpha, 0.3f, 0.7f);
        Sim.Seconds(0.6f);
        Assert.Equal(0f, tutorial.alpha);
    }

    [Fact]
    public void Flight_ThrustTurnTurboAndEnergy_ThenGamepadSteersTowardStick()
    {
        var ship = Sim.Started();
        Sim.Truce();
        var reactor = ship.Reactor;

        // D turns right, and turning costs no energy: the reactor refills.
        float energy = reactor.Energy;
        Sim.Hold(KeyCode.D);
        Sim.Seconds(1);
        Sim.Release(KeyCode.D);
        float heading = ship.transform.eulerAngles.y;
        // The heading range is wide, so only the direction of the turn and a bounded turn rate are
        // checked.
        Assert.InRange(heading, 5f, 45f);
        float idleGain = reactor.Energy - energy;
        Assert.True(idleGain > 1, "idle refill " + idleGain);

        // W thrusts along the heading and draws energy.
        var from = ship.transform.position;
        energy = reactor.Energy;
        Sim.Hold(KeyCode.W);
        Sim.Seconds(1);
        float speed = ship.Rigid.velocity.magnitude;
        var moved = Sim.Flat(ship.transform.position - from);
        Assert.True(speed > 2, "speed " + speed);
        // Movement within 2° of forward and an unchanged heading show that W alone neither turns
        // nor drifts sideways.
        Assert.True(Vector3.Angle(moved, ship.transform.forward) < 2, "moved " + moved + " heading " + heading);
        Assert.Equal(heading, ship.transform.eulerAngles.y, 0.01f);
        // Thrust must cost more than 2 energy per second beyond the idle refill.
        Assert.True(reactor.Energy - energy < idleGain - 2, "thrust gain " + (reactor.Energy - energy) + " idle " + idleGain);

        // LeftShift (turbo) accelerates faster, and draws more than the reactor makes.
        energy = reactor.Energy;
        Sim.Hold(KeyCode.LeftShift);
        Sim.Seconds(1);
        Sim.Release(KeyCode.W, KeyCode.LeftShift);
        // Over the turbo second the speed gain must exceed 1.5 times the speed reached after the
        // plain-thrust second.
        Assert.True(ship.Rigid.velocity.magnitude - speed > 1.5f * speed, "turbo " + ship.Rigid.velocity.magnitude + " after " + speed);
        // A net drop means turbo draws more than the reactor produces in the same time.
        Assert.True(reactor.Energy < energy, "turbo energy " + reactor.Energy + " from " + energy);

        // The stick switches to gamepad steering: the ship turns toward the stick (east, 90°) and
        // settles there, where the keyboard's "Horizontal" alone would keep turning.
        Input.SetAxis("Left Stick X Axis", 1);
        Input.SetAxis("Horizontal", 1);
        float maxHeading = 0;
        // Ten seconds of frames; the highest heading seen catches any overshoot past 90°. Because
        // eulerAngles.y wraps into 0 to 360, continued turning would also show as a value above
        // 90.5.
        for (int i = 0; i < 10 * 60; i++)
        {
            Engine.Frame();
            maxHeading = Math.Max(maxHeading, ship.transform.eulerAngles.y);
        }
        Assert.InRange(ship.transform.eulerAngles.y, 70f, 90.5f);
        Assert.True(maxHeading <= 90.5f, "overshot to " + maxHeading);
    }

    [Fact]
    public void Camera_FollowsPlayer_AndScrollZoomsWithinElevationBounds()
    {
        var ship = Sim.Started();
        Sim.Truce();
        var cam = Player.Instance.cameraController;

        Sim.Hold(KeyCode.W);
        Sim.Seconds(1);
        Sim.Release(KeyCode.W);
        Assert.True(Sim.Flat(ship.transform.position).magnitude > 3);
        // The camera is compared on the flat plane only, since it sits above the ship.
        Assert.True(Vector3.Distance(Sim.Flat(ship.transform.position), Sim.Flat(cam.gameCamera.transform.position)) < 0.5f);

        // The wheel turns for 10 frames, then the camera eases for 3 s.
        float lowest = float.MaxValue, highest = float.MinValue;
        // The lowest and highest values accumulate over both scrolls, so any single frame beyond a
        // bound fails the checks below.
        void Scroll(float amount)
        {
            for (int i = 0; i < 10 + 3 * 60; i++)
            {
                Input.SetAxis("Mouse ScrollWheel", i < 10 ? amount : 0);
                Engine.Frame();
                lowest = Math.Min(lowest, cam.Elevation);
                highest = Math.Max(highest, cam.Elevation);
            }
        }

        Scroll(1); // in, far past the lower bound
        // After easing, the camera rests just above the lower bound rather than at the requested
        // zoom.
        Assert.InRange(cam.Elevation, cam.minGameElevation, cam.minGameElevation + 0.5f);
        Scroll(-1); // out, far past the upper bound
        Assert.InRange(cam.Elevation, cam.maxGameElevation - 0.5f, cam.maxGameElevation);
        Assert.InRange(lowest, cam.minGameElevation - 0.01f, cam.maxGameElevation);
        Assert.InRange(highest, cam.minGameElevation, cam.maxGameElevation + 0.01f);
    }

    [Fact]
    public void Hud_BarsAndTexts_FollowPlayerShip()
    {
        var ship = Sim.Started();
        var bars = Object.FindObjectOfType<ShipStats>();
        var texts = Object.FindObjectOfType<ResourceHud>();
        Sim.Seconds(2);
        // The crew count is read from the HUD text itself, so the later check tests the HUD's
        // update rather than the ship data.
        int crew = int.Parse(texts.crewText.text);
        ship.GetModuleAt(new HexCoordinates(-1, 0)).Health.TakeDamage(120); // a hit on the armour
        ship.Resources.Crew -= 3;
        // Two frames give the bars and texts time to reflect the damage and the crew change.
        Sim.Frames(2);

        Assert.Equal(ship.Reactor.Energy / ship.Reactor.MaxEnergy, bars.energyBar.fill.fillAmount, 0.01f);
        // Requiring a visibly partial fill keeps the comparison from passing on an empty or full
        // bar.
        Assert.True(bars.energyBar.fill.fillAmount > 0.05f);
        Assert.Equal(ship.hullIntegrity, bars.hullBar.fill.fillAmount, 0.01f);
        Assert.True(bars.hullBar.fill.fillAmount < 0.95f);
        Assert.Equal((crew - 3).ToString(), texts.crewText.text);
        Assert.Equal(ship.Resources.Missiles.ToString(), texts.missileText.text);
        // Each simulated frame is 1/60 s, so the counter shows 60.
        Assert.Equal("FPS: 60", Object.FindObjectOfType<DevUtil>().fpsDisplay.text);
    }

    [Fact]
    public void QuickSaveAndLoad_F6SavesAndLogsJson_F7ReturnsShipToSavedPosition()
    {
        Sim.Started();
        Sim.Hold(KeyCode.W);
        Sim.Seconds(1);
        Sim.Release(KeyCode.W);

        // Only the F6 frame's console output is captured. The position is read after it, matching
        // what was saved in that frame.
        var log = Sim.Log(() => Sim.Press(KeyCode.F6));
        var saved = Player.PlayerShip.transform.position;
        var data = GameManager.GameData.playerData.playerShipData;
        Assert.Equal("PlayerShip", data.persistentId);
        Assert.True(Vector3.Distance(saved, new Vector3(data.x, data.y, data.z)) < 0.01f);
        // The save is logged as JSON, with a space after each colon.
        Assert.Contains("\"playerShipData\"", log);
        Assert.Contains("\"persistentId\": \"PlayerShip\"", log);

        Sim.Hold(KeyCode.W);
        Sim.Seconds(1);
        Sim.Release(KeyCode.W);
        Assert.True(Vector3.Distance(saved, Player.PlayerShip.transform.position) > 2);

        Sim.Press(KeyCode.F7);
        // Press runs a single frame, so the load restores the saved position within that frame.
        Assert.True(Vector3.Distance(saved, Player.PlayerShip.transform.position) < 0.01f);
    }

    [Fact]
    public void Death_F9BreaksShipUp_TwoSecondsLaterTutorialAndQuickSaveReturn()
    {
        Sim.Started(out var scene);
        Sim.Hold(KeyCode.W); // input: the tutorial fades
        Sim.Seconds(1);
        Sim.Release(KeyCode.W);
        var diedAt = Player.PlayerShip.transform.position;
        AudioSource.Played.Clear();

        Sim.Press(KeyCode.F9);
        // The ship is gone in the same frame as the F9 press. The check uses Unity's == null,
        // which also holds for destroyed objects.
        Assert.True(Player.PlayerShip == null);
        Assert.Contains("MODULE_BREAK", AudioSource.Played);

        // At 1.9 s after death there is still no ship, and the tutorial is still faded from the
        // earlier input.
        Sim.Seconds(1.9f);
        Assert.True(Player.PlayerShip == null);
        Assert.Equal(0f, UIManager.Instance.tutorialScreen.alpha);

        // By 2.1 s the respawn has happened: the tutorial is fully shown again and all nine
        // modules are alive.
        Sim.Seconds(0.2f);
        var ship = Player.PlayerShip;
        Assert.True(ship != null);
        Assert.Equal(1f, UIManager.Instance.tutorialScreen.alpha);
        Assert.Equal(9, ship.Modules.Count(m => m.IsAlive));
        // The respawn uses the sector start, not the quick save's position or the place of death.
        Assert.True(Vector3.Distance(scene.startSector.playerStart, ship.transform.position) < 0.01f);
        Assert.True(Vector3.Distance(diedAt, ship.transform.position) > 2);

        // Saved while dead, the restart loads the world and no ship.
        Sim.Press(KeyCode.F9);
        // F9 again, then a save half a second later while no ship exists, so the saved ship data
        // is null.
        Sim.Seconds(0.5f);
        Sim.Press(KeyCode.F6);
        Assert.Null(GameManager.GameData.playerData.playerShipData);
        // The two seconds span the restart after this second death; the log must stay free of
        // exceptions while loading a save without a ship.
        var log = Sim.Log(() => Sim.Seconds(2));
        Assert.DoesNotContain("Exception", log);
        Assert.True(Player.PlayerShip == null);
        Assert.Equal("sector_alpha_0_0", GameWorld.PlayerSector.name);
    }

    [Fact]
    public void DevKeys_KeypadPlusAndMinusEaseTimeScale_EscapeQuitsAndPauses()
    {
        Sim.Started();

        Sim.Press(KeyCode.KeypadPlus);
        Sim.Frames(1);
        // One frame after KeypadPlus the scale has moved only part of the way, and half a second
        // later it settles at 1.333.
        Assert.InRange(Time.timeScale, 1.01f, 1.3f); // easing, not a jump
        Sim.Seconds(0.5f);
        Assert.Equal(1.333f, Time.timeScale, 0.001f);

        Sim.Press(KeyCode.KeypadMinus);
        Sim.Frames(1);
        Assert.InRange(Time.timeScale, 1.03f, 1.32f);
        Sim.Seconds(0.5f);
        Assert.Equal(1f, Time.timeScale, 0.001f); // 1.333 * 0.75 snaps to 1

        Assert.False(GameManager.IsPaused);
        // Escape both asks the engine to quit and pauses the game.
        Sim.Press(KeyCode.Escape);
        Assert.True(Engine.QuitRequested);
        Assert.True(GameManager.IsPaused);
    }

    [Fact]
    public void Sound_LeftClickPlaysWarmupFromPool_BurstBeyondPoolIsDroppedWithWarning()
    {
        Sim.Started();
        var pool = SoundManager.Instance;
        AudioSource.Played.Clear();

        Sim.Press(KeyCode.Mouse0);
        // Exactly one warmup sound is recorded, and a pooled source is still playing it.
        Assert.Single(AudioSource.Played, "TURRET_WARMUP");
        Assert.Contains(pool.GetComponentsInChildren<AudioSource>(), a => a.isPlaying && a.clip.name == "TURRET_WARMUP");

        Sim.Seconds(1.5f); // every pooled clip (1 s) has ended
        AudioSource.Played.Clear();
        var log = Sim.Log(() =>
        {
            // All sounds are requested within one frame. The first maxAudioSources take the pooled
            // sources, and each of the three extra is dropped with one warning line.
            for (int i = 0; i < pool.maxAudioSources + 3; i++)
                SoundManager.PlaySound(SoundManager.GameSound.MODULE_BREAK, Vector3.zero);
        });
        Assert.Equal(pool.maxAudioSources, AudioSource.Played.Count(n => n == "MODULE_BREAK"));
        Assert.Equal(3, log.Split('\n').Count(l => l.Contains("Out of audio sources")));
    }
}

// Shipbuilder.FindOrphans: the grid's flood fill from the bridge over living modules.
public class OrphanRuleTests
{
    [Fact]
    public void DeadReactor_CutsOffCargoBehindIt()
    {
        var ship = Sim.Started();
        // The cargo at (0,-2) connects to the bridge only through the reactor at (0,-1).
        var reactor = ship.GetModuleAt(new HexCoordinates(0, -1));
        var cargo = ship.GetModuleAt(new HexCoordinates(0, -2));
        // Only the health value is zeroed, so the module stays on the ship and the search must
        // treat it as dead.
        reactor.Health.current = 0;

        var orphans = Shipbuilder.FindOrphans(ship);

        // The dead reactor itself is no longer connected either.
        Assert.Equal(new HashSet<ShipModule> { reactor, cargo }, new HashSet<ShipModule>(orphans));
    }

    [Fact]
    public void DeadBridge_OrphansEveryModule()
    {
        var ship = Sim.Started();
        // Every module, the dead bridge included, counts as an orphan once the starting point of
        // the fill is dead.
        ship.Bridge.Health.current = 0;

        var orphans = Shipbuilder.FindOrphans(ship);

        Assert.Equal(new HashSet<ShipModule>(ship.Modules), new HashSet<ShipModule>(orphans));
    }
}

// Health.TakeDamage's armour and ArmorSystem's neighbour bonus.
public class ArmorRuleTests
{
    static Health ArmorHealth(Ship ship) { return ship.GetModuleAt(new HexCoordinates(-1, 0)).Health; } // 200 hp

    [Fact]
    public void NoArmor_TakesFullDamage()
    {
        var health = ArmorHealth(Sim.Started());
        // With no armour, TakeDamage returns the full damage as the amount taken.
        health.armorRating = 0;
        float before = health.current;

        Assert.Equal(100f, health.TakeDamage(100));
        Assert.Equal(before - 100, health.current);
    }

    [Fact]
    public void Armor_AbsorbsLogMeanOfItsBounds()
    {
        var health = ArmorHealth(Sim.Started());
        health.armorRating = 50;
        float before = health.current;

        // Bounds: rating% of the damage, and (1 - 0.95^(rating/100)) of it; absorbed is their log-mean.
        double upper = 0.5 * 100, lower = (1 - Math.Pow(0.95, 0.5)) * 100;
        // Upper bound 50; lower bound (1 - 0.95^0.5) * 100 ≈ 2.53. Log-mean (50 - 2.53) / (ln 50 -
        // ln 2.53) ≈ 47.47 / 2.984 ≈ 15.9 absorbed.
        double absorbed = (upper - lower) / (Math.Log(upper) - Math.Log(lower));
        Assert.Equal(15.9, absorbed, 0.05);

        // TakeDamage returns the damage left after absorption, about 84.1, and takes the same
        // amount off current.
        Assert.Equal(100 - absorbed, health.TakeDamage(100), 0.01);
        Assert.Equal(before - (100 - absorbed), health.current, 0.01);

        Assert.Equal(0f, health.TakeDamage(0)); // none to absorb
        Assert.Equal(before - (100 - absorbed), health.current, 0.01);
    }

    [Fact]
    public void RefreshBuild_GivesArmorNeighboursTheArmorModulesRating()
    {
        var ship = Sim.Started();
        // RefreshBuild recomputes each module's armour from the build before ratings are read.
        ship.RefreshBuild();
        int baseArmor = ship.Stats.GetStatValue(Stat.ARMOR);
        var armor = (ArmorModule)ship.GetModuleAt(new HexCoordinates(-1, 0));

        Assert.Equal(baseArmor + armor.armorRating, ship.Bridge.Health.armorRating); // (0,0) touches (-1,0)
        Assert.Equal(baseArmor, ship.GetModuleAt(new HexCoordinates(0, -2)).Health.armorRating); // cargo does not
    }
}

// EntityStats: own base stats over team-manager defaults, team stats over both, modifiers on top.
public class EntityStatsRuleTests
{
    [Fact]
    public void BaseStats_OwnOverDefaults_TeamOverBoth()
    {
        // The prefab's own stats and the team stats are changed before the first frame, so both
        // the spawned and the loaded ship are built with them.
        var scene = Sim.Build();
        var own = scene.playerShipPrefab.GetComponent<EntityStats>().baseStats;
        own.Add(new BaseStat { stat = Stat.PLASMA_RANGE, value = 70 });
        own.Add(new BaseStat { stat = Stat.MISSILES_RANGE, value = 170 });
        var team = TeamManager.GetTeam(TeamId.PLAYER).teamStats;
        team.Add(new BaseStat { stat = Stat.MISSILES_RANGE, value = 200 });
        team.Add(new BaseStat { stat = Stat.DROP_PICKUP_RANGE, value = 25 });
        Sim.Seconds(1);

        var stats = Player.PlayerShip.Stats;
        // REPAIR_RATE_100 is set at neither level, so it falls back to the team manager's default.
        Assert.Equal(Default(Stat.REPAIR_RATE_100), stats.GetStatValue(Stat.REPAIR_RATE_100));
        Assert.Equal(70, stats.GetStatValue(Stat.PLASMA_RANGE));
        // The ship's own value of 170 is overridden by the team's 200.
        Assert.Equal(200, stats.GetStatValue(Stat.MISSILES_RANGE));
        Assert.Equal(25, stats.GetStatValue(Stat.DROP_PICKUP_RANGE));
    }

    [Fact]
    public void ModuleStats_AddOnTopOfBase()
    {
        var ship = Sim.Started();
        var reactor = (StatModule)ship.GetModuleAt(new HexCoordinates(0, -1));
        int reactorReserves = reactor.statValues.Single(s => s.stat == Stat.ENERGY_RESERVES).value;
        Assert.True(reactorReserves > 0);

        // The reactor's reserves add to the default, not replace it.
        Assert.Equal(Default(Stat.ENERGY_RESERVES) + reactorReserves, ship.Stats.GetStatValue(Stat.ENERGY_RESERVES));
    }

    static int Default(Stat stat) { return TeamManager.Instance.defaultStats.Single(s => s.stat == stat).value; }
}

// EngineSystem: turbo short of energy thrusts what that energy buys at the turbo rate.
public class EngineRuleTests
{
    [Fact]
    public void TurboShortOfEnergy_ThrustsLessThanFullTurbo()
    {
        var ship = Sim.Started();
        Sim.Hold(KeyCode.W, KeyCode.LeftShift);
        Sim.Frames(2);
        // Full thrust is the sum of each engine's thrust scaled by its efficacy.
        float maxThrust = ship.Modules.OfType<EngineModule>().Sum(m => m.Efficacy * m.thrust);
        float turboDraw = EngineSystem.E_PER_THRUST * maxThrust * 3;
        float impulse = 0;
        for (int i = 0; i < 3; i++) // a frame with a fixed step among them
        {
            // Energy is reset before each frame to 90% of a full turbo draw, so the engines can
            // afford only that share. The highest impulse is kept because thrust applies only in a
            // frame with a fixed step.
            ship.Reactor._energy = 0.9f * turboDraw;
            Engine.Frame();
            impulse = Math.Max(impulse, ship.Engines.EffectiveImpulse);
        }
        Sim.Release(KeyCode.W, KeyCode.LeftShift);

        Assert.Equal(0.9f * 2.5f, impulse, 3);
    }
}

// ReactorSystem: refill at ENERGY_PRODUCTION_100 / 100 per second, capped at MaxEnergy.
public class ReactorRuleTests
{
    [Fact]
    public void Energy_RisesByProductionPerSecond()
    {
        var ship = Sim.Started(); // below a quarter full: missile fabrication draws nothing yet
        float before = ship.Reactor.Energy;
        Sim.Seconds(1);

        // Production is stored in hundredths per second; the 0.05 tolerance allows for frame
        // timing.
        float perSecond = ship.Stats.GetStatValue(Stat.ENERGY_PRODUCTION_100) / 100f;
        Assert.InRange(ship.Reactor.Energy - before, perSecond - 0.05f, perSecond + 0.05f);
    }

    [Fact]
    public void Energy_StopsAtMaxEnergy()
    {
        var reactor = Sim.Started().Reactor;
        reactor._energy = reactor.MaxEnergy - 2; // a moment short of full
        float highest = 0;
        // The highest value is tracked every frame, so a frame that passes MaxEnergy before being
        // clamped would fail the last check.
        for (int i = 0; i < 60; i++)
        {
            Engine.Frame();
            highest = Math.Max(highest, reactor.Energy);
        }

        Assert.InRange(reactor.Energy, reactor.MaxEnergy - 0.1f, reactor.MaxEnergy);
        Assert.True(highest <= reactor.MaxEnergy, "rose to " + highest);
    }

    [Fact]
    public void DrawEnergy_LowersEnergy()
    {
        var reactor = Sim.Started().Reactor;
        float before = reactor.Energy;

        // Drawing 3 lowers Energy by exactly 3 within the same call, with no frame run.
        reactor.DrawEnergy(3);

        Assert.Equal(before - 3, reactor.Energy, 0.0001f);
    }
}
