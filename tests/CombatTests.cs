using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

using Object = UnityEngine.Object;

// Combat, played on the game scene the start program builds.
public class CombatTests
{
    // Enemies hold still: no AI, no drift.
    internal static void Calm()
    {
        foreach (var ship in GameWorld.Ships.Where(s => s != Player.PlayerShip))
        {
            ship.AI.enabled = false;
            ship.Rigid.velocity = ship.Rigid.angularVelocity = Vector3.zero;
        }
    }

    internal static T[] All<T>() where T : Object { return Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

    internal static Ship ShipNamed(string name) { return GameWorld.Ships.First(s => s.prefabName == name); }

    // The raider the distance ahead of the player, its nose (the turret at (0,1), between its armour modules) toward it.
    internal static Ship RaiderAhead(float distance)
    {
        Calm();
        var raider = ShipNamed("Raider");
        raider.transform.position = new Vector3(0, 0, distance);
        raider.transform.rotation = Quaternion.Euler(0, 180, 0);
        return raider;
    }

    // Damage left after Health's armour (the log-mean of its two bounds).
    internal static float AfterArmor(float damage, int rating)
    {
        double upper = rating / 100.0 * damage, lower = (1 - Math.Pow(0.95, rating / 100.0)) * damage;
        return (float)(damage - (upper - lower) / (Math.Log(upper) - Math.Log(lower)));
    }

    [Fact]
    public void Turrets_HeldLeftButtonFiresInTurnAtPointer_BoltsHitEnemyThroughArmour_AndDieAtRange()
    {
        var ship = Sim.Started();
        var raider = RaiderAhead(30);
        Input.mousePosition = Camera.main.WorldToScreenPoint(raider.GetModuleAt(new HexCoordinates(0, 1)).transform.position);
        var health = raider.Modules.ToDictionary(m => m, m => m.Health.current);
        ship.Reactor._energy = 30; // enough for a second of fire, and under the quarter at which missiles are made from it
        float energy = ship.Reactor.Energy;
        AudioSource.Played.Clear();

        // Each new bolt: from the turret at x 0 or the one at x 0.87 (a bolt's age drops when it is fired again).
        var (sides, ages) = (new List<bool>(), new Dictionary<SimpleProjectile, float>());
        (ShipModule hit, float loss, bool impact) = (null, 0f, false);
        Sim.Hold(KeyCode.Mouse0);
        for (int i = 0; i < 60; i++)
        {
            Engine.Frame();
            foreach (var bolt in All<SimpleProjectile>())
            {
                if (!ages.TryGetValue(bolt, out var age) || bolt.Age < age) sides.Add(bolt.transform.position.x > 0.43f);
                ages[bolt] = bolt.Age;
            }
            impact |= All<ParticleAutodestruct>().Any(p => p.name.StartsWith("Plasma Impact"));
            hit = hit ?? raider.Modules.FirstOrDefault(m => m.Health.current < health[m]);
            if (hit != null && loss == 0) loss = health[hit] - hit.Health.current;
        }
        Sim.Release(KeyCode.Mouse0);

        // 2 turrets x 4 shots a second, alternating, each drawing FIRE_ENERGY.
        Assert.InRange(sides.Count, 7, 9);
        Assert.All(sides.Skip(1).Select((side, i) => side != sides[i]), Assert.True);
        float produced = ship.Stats.GetStatValue(Stat.ENERGY_PRODUCTION_100) / 100f;
        Assert.Equal(energy + produced - TurretSystem.FIRE_ENERGY * sides.Count, ship.Reactor.Energy, 0.3f);

        // The first hit: plasma damage less the module's armour, its armour neighbours' bonus included.
        Assert.True(hit != null, "no hit");
        Assert.True(hit.Health.armorRating > raider.Stats.GetStatValue(Stat.ARMOR));
        Assert.Equal(AfterArmor(ship.Turrets.Damage, hit.Health.armorRating), loss, 0.03f);
        Assert.Contains("PROJECTILE_IMPACT", AudioSource.Played);
        Assert.True(impact);

        // Aimed at empty space: one shot, which dies after flying its range.
        Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(-40, 0, 0));
        Sim.Seconds(0.5f);
        Sim.Press(KeyCode.Mouse0);
        var shot = All<SimpleProjectile>().Single(b => b.Age < 0.05f);
        var (from, flown) = (shot.transform.position, 0f);
        while (shot.gameObject.activeSelf && flown < 200)
        {
            flown = Vector3.Distance(from, shot.transform.position);
            Engine.Frame();
        }
        Assert.Equal(ship.Stats.GetStatValue(Stat.PLASMA_RANGE), ship.Turrets.Range);
        Assert.InRange(flown, ship.Turrets.Range - 3, ship.Turrets.Range + 0.5f);
    }

    [Fact]
    public void Damage_ModulesBurnByHealthAndMostDamagedIsRepaired_WithHullIntegrityOnlyBridgeBreaksShip()
    {
        var ship = Sim.Started(out var scene);
        Calm();
        Health At(int col, int row) { return ship.GetModuleAt(new HexCoordinates(col, row)).Health; }
        var (armor, turret, bay) = (At(-1, 0), At(0, 1), At(0, 2));
        (armor.current, turret.current, bay.current) = (0.3f * armor.maxHealth, 0.875f * turret.maxHealth, 0.6f * bay.maxHealth);
        Sim.Seconds(1);

        // Only the most damaged module is repaired, at REPAIR_RATE_100 / 100 a second.
        Assert.Equal(0.3f * armor.maxHealth + ship.Stats.GetStatValue(Stat.REPAIR_RATE_100) * 0.01f, armor.current, 0.05f);
        Assert.Equal(0.875f * turret.maxHealth, turret.current);

        // Smoke at or below 75% health, fire at or below 40%; an undamaged module does not burn.
        bool[] Burning(Health h) { return h.GetComponentInChildren<BurnEffect>().damageEffects.Select(e => e.particleSystem.emission.enabled).ToArray(); }
        Assert.Equal(new[] { true, true }, Burning(armor));
        Assert.Equal(new[] { true, false }, Burning(bay));
        Assert.Equal(new[] { false, false }, Burning(turret));
        Assert.Null(ship.Bridge.GetComponentInChildren<BurnEffect>());

        TechnologyManager.AddTech(TeamId.PLAYER, scene.hullIntegrity);
        At(0, -1).Kill(); // the reactor, which alone holds the cargo on
        Sim.Frames(2);
        Assert.Equal(9, ship.Modules.Count);
        Assert.Empty(CombatTests.All<ModuleDestruction>());

        ship.Bridge.Health.Kill();
        Sim.Frames(1);
        Assert.True(Player.PlayerShip == null);
    }

    [Fact]
    public void Drops_CargoTractorsInDropsInPickUpRange_PowerUpRaisesPlasmaDamage()
    {
        var ship = Sim.Started(out var scene);
        Calm();
        float damage = ship.Turrets.Damage, range = ship.Cargo.PickUpDistance;
        var near = (Drop)Object.Instantiate(scene.powerUpDrop, ship.Position + new Vector3(0, 0, range - 3), Quaternion.identity);
        var far = (Drop)Object.Instantiate(scene.resourceDrop, ship.Position + new Vector3(range + 3, 0, 0), Quaternion.identity);
        AudioSource.Played.Clear();

        Sim.Frames(2);
        var beam = All<TractorBeam>().Single();
        Assert.Same(near, beam.drop);
        Sim.Seconds(1.5f);

        Assert.True(beam == null);
        Assert.Contains("PICKUP_DEFAULT", AudioSource.Played);
        Assert.Equal(damage + scene.powerUpDrop.powerUpPrefab.amount, ship.Turrets.Damage);
        Assert.Same(ship.transform, ship.GetComponentInChildren<ShipPowerUp>().transform.parent);
        Assert.Equal(range + 3, Vector3.Distance(ship.Position, far.transform.position), 0.01f);
    }

    [Fact]
    public void SwitchShip_KeypadEnterTakesNextShip_OldOneBackToAI()
    {
        var old = Sim.Started();
        var ships = GameWorld.Ships;
        var next = ships[(ships.IndexOf(old) + 1) % ships.Count];

        Sim.Press(KeyCode.KeypadEnter);
        Assert.Same(next, Player.PlayerShip);
        Assert.True(old.AI.enabled);
        Assert.False(next.AI.enabled);

        Sim.Hold(KeyCode.W); // the keys now fly the new ship
        Sim.Frames(5);
        Sim.Release(KeyCode.W);
        Assert.Equal(1f, next.Engines.ThrustImpulse);
    }
}

// The rules the combat jobs rest on.
public class CombatRuleTests
{
    // Projectile.OnTriggerEnter: only enemies' Health is hit.
    [Theory]
    [InlineData("Player Ship", false)]
    [InlineData("Raider", true)]
    public void PlayerBolt_ThroughShipNose_DamagesOnlyEnemy(string shipName, bool enemy)
    {
        Sim.Started();
        CombatTests.Calm();
        var ship = CombatTests.ShipNamed(shipName);
        ship.hullCollapse = 0; // no repair while we read health
        var nose = ship.GetModuleAt(new HexCoordinates(0, 1));
        var health = ship.Modules.ToDictionary(m => m, m => m.Health.current);
        var bolt = PrefabManager.GetInstance("Plasma Bolt").GetComponent<Projectile>();
        bolt.transform.position = nose.transform.position + ship.transform.forward * 5;
        bolt.transform.LookAt(nose.transform.position);
        (bolt.Owner.teamId, bolt.Rigidbody.velocity, bolt.damage) = (TeamId.PLAYER, bolt.transform.forward * 100, 10);
        bolt.Range = 60;
        AudioSource.Played.Clear();

        Sim.Frames(8); // 13 units: through the whole ship

        // The raider's nose touches both its armour modules.
        float expected = enemy ? CombatTests.AfterArmor(10, ship.Stats.GetStatValue(Stat.ARMOR) + 40) : 0;
        Assert.Equal(expected, health[nose] - nose.Health.current, 0.001f);
        Assert.All(ship.Modules.Where(m => m != nose), m => Assert.Equal(health[m], m.Health.current));
        Assert.Equal(enemy, AudioSource.Played.Contains("PROJECTILE_IMPACT"));
        Assert.Equal(!enemy, bolt.gameObject.activeSelf);
    }

    // Ship.OnModuleKilled → ModuleDestruction → ModuleShatter → Dropper.
    [Fact]
    public void ReactorDeath_InPlay_OrphansDriftOffAsOneDestruction_ThenEveryOneShattersAndDrops()
    {
        var scene = Sim.Build();
        foreach (var dropper in scene.moduleFactory.prefabs.Select(p => p.GetComponent<Dropper>()).Where(d => d != null))
        {
            dropper.drops.Clear(); // always a resource drop
            dropper.drops.Add(new DropEntry { drop = scene.resourceDrop, frequency = 1 });
        }
        Sim.Seconds(1);
        var ship = Player.PlayerShip;
        CombatTests.Calm();
        ship.Cargo.enabled = false; // the drops stay where they fall

        ship.GetModuleAt(new HexCoordinates(0, -1)).Health.TakeDamage(1000);
        Sim.Frames(1);
        var destruction = CombatTests.All<ModuleDestruction>().Single();
        var orphans = destruction.GetComponentsInChildren<ShipModule>();
        Assert.Equal(new[] { "Cargo", "Reactor" }, orphans.Select(m => m.name).OrderBy(n => n));
        Assert.Equal(7, ship.Modules.Count);
        Assert.All(orphans, m => Assert.DoesNotContain(m, ship.Modules));

        var shatters = new HashSet<ModuleShatter>();
        for (int i = 0; i < 4 * 60; i++)
        {
            Engine.Frame();
            shatters.UnionWith(CombatTests.All<ModuleShatter>());
            if (i == 30) Assert.All(orphans, m => Assert.True(Vector3.Distance(ship.Position, m.transform.position) > 4, "not drifting off"));
        }

        Assert.True(destruction == null);
        Assert.Equal(orphans.Length, shatters.Count);
        Assert.All(shatters, s => Assert.False(s.gameObject.activeSelf)); // every one shattered
        Assert.Equal(orphans.Length, CombatTests.All<ResourceDrop>().Length);
    }

    // Ship.Update: total module health below hullCollapse kills the bridge.
    [Theory]
    [InlineData(0.38f, true)]  // 48% of the hull
    [InlineData(0.43f, false)] // 52%
    public void BridgeDies_OnlyBelowHullCollapse(float rest, bool collapses)
    {
        var ship = Sim.Started();
        CombatTests.Calm();
        foreach (var m in ship.Modules.Where(m => m != ship.Bridge)) m.Health.current = rest * m.Health.maxHealth;
        float hull = ship.Modules.Sum(m => m.Health.current) / ship.Modules.Sum(m => m.Health.maxHealth);
        Assert.Equal(collapses, hull < ship.hullCollapse);

        Sim.Frames(2);

        Assert.Equal(collapses, ship == null);
    }

    // Ship.OnCollisionEnter: mass-weighted impulses above COLLISION_MIN_IMPULSE damage the touching modules.
    [Theory]
    [InlineData(25f, false)] // impulses about 50 and 56
    [InlineData(60f, true)]  // about 120 and 135
    public void ClosingShips_DamageTouchingModules_OnlyAboveMinImpulse(float speed, bool damages)
    {
        var ship = Sim.Started();
        var raider = CombatTests.RaiderAhead(8);
        var health = ship.Modules.Concat(raider.Modules).ToDictionary(m => m, m => m.Health.current);
        AudioSource.Played.Clear();

        raider.Rigid.velocity = new Vector3(0, 0, -speed);
        Sim.Frames(30);

        var touching = new[] { ship.GetModuleAt(new HexCoordinates(0, 2)), raider.GetModuleAt(new HexCoordinates(0, 1)) }; // the noses
        Assert.Equal(damages ? touching : new ShipModule[0], health.Keys.Where(m => m.Health.current < health[m] - 0.5f));
        Assert.Equal(damages, AudioSource.Played.Contains("SHIP_COLLISION"));
    }

    // ShipPowerUp: its stat is raised for its duration, then it fades and leaves.
    [Fact]
    public void PickedUpPowerUp_RaisesStatForItsDuration_ThenLeaves()
    {
        var ship = Sim.Started(out var scene);
        CombatTests.Calm();
        var power = scene.powerUpDrop.powerUpPrefab;
        float damage = ship.Turrets.Damage;

        ((Drop)Object.Instantiate(scene.powerUpDrop, new Vector3(0, 0, -100), Quaternion.identity)).PickedUp(ship);
        Sim.Seconds(power.duration - 0.2f);
        Assert.Equal(damage + power.amount, ship.Turrets.Damage);

        Sim.Seconds(0.4f);
        Assert.Equal(damage, ship.Turrets.Damage);
        Sim.Seconds(1);
        Assert.Null(ship.GetComponentInChildren<ShipPowerUp>());

        // One left lying fades out once, when its time is up.
        var lying = (PowerUpDrop)Object.Instantiate(scene.powerUpDrop, new Vector3(0, 0, -100), Quaternion.identity);
        Sim.Seconds(lying.destroyAfter + 0.2f);
        Assert.Single(lying.GetComponents<SmoothRemove>());
    }
}
