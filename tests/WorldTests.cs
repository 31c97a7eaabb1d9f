/*
 * Plays the world systems on the started scene: streaming of the 3x3 sector block around the
 * player, warp through a nexus, map mode, edgedar icons and missile lock, world validation, editor
 * rebuilds and loading of saved sectors. StillStart freezes the other ships so that positions in
 * the asserts depend only on what each test does. While runs Engine.Frame at 60 frames per
 * simulated second until its condition fails, and the warp tests use it to wait for
 * GameManager.Transition to start and clear. Sectors and InPlayerSector read the scene hierarchy:
 * sectors are direct children of GameWorld, and persistent objects are direct children of a
 * sector. Sector ids follow "sector_alpha_x_z", 4000 units apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

using Object = UnityEngine.Object;

// World: sector streaming, warp, map and edgedar, played on the game scene the start builds.
public class WorldTests
{
    // The started scene with the enemies' AI off and their engines and drift stopped, so nothing moves on its own.
    static Ship StillStart()
    {
        var ship = Sim.Started();
        foreach (var s in GameWorld.Ships.Where(s => s != ship))
        {
            // The chained assignments set both flags false and both impulses to zero.
            s.AI.enabled = s.Turrets.Firing = false;
            s.Engines.ThrustImpulse = s.Engines.TurnImpulse = 0;
            s.Rigid.velocity = s.Rigid.angularVelocity = Vector3.zero;
        }
        return ship;
    }

    /// <summary>
    /// ToDictionary throws on a repeated name, so sector object names must be unique.
    /// </summary>
    static Dictionary<string, Transform> Sectors() { return GameWorld.Instance.transform.Cast<Transform>().ToDictionary(t => t.name); }

    /// <summary>
    /// GetComponent gives null for a child without a PersistentObject, so such a child shows up as
    /// a null entry.
    /// </summary>
    static List<PersistentObject> InPlayerSector() { return GameWorld.PlayerSector.transform.Cast<Transform>().Select(t => t.GetComponent<PersistentObject>()).ToList(); }

    /// <summary>
    /// Gap sums the absolute channel differences. For example, (1, 0, 0, 1) against (0.99, 0, 0, 1)
    /// gives 0.01.
    /// </summary>
    static float Gap(Color a, Color b) { return Math.Abs(a.r - b.r) + Math.Abs(a.g - b.g) + Math.Abs(a.b - b.b) + Math.Abs(a.a - b.a); }

    // Runs frames while the condition holds, at most the given seconds.
    static void While(Func<bool> condition, float seconds, Action each = null)
    {
        // The condition is checked before each frame, so a condition that is already false runs no
        // frame. A limit of 2 seconds allows at most 120 frames, and each runs after its frame.
        for (int i = 0; i < seconds * 60 && condition(); i++) { Engine.Frame(); each?.Invoke(); }
    }

    [Fact]
    public void Streaming_PastTheEdge_PlayerEntersNextSector_AndTheThreeByThreeFollows()
    {
        var ship = Sim.Started();
        int startObjects = GameWorld.PlayerSector.transform.childCount;
        // x = 2010 is 10 units past the +2000 edge of the start sector, so the player moves into
        // sector 1_0 at local x = 2010 − 4000 = −1990.
        ship.transform.position = new Vector3(2010, 0, 30);
        Sim.Frames(1);

        var at = GameWorld.PlayerCoordinates;
        Assert.Equal("sector_alpha_1_0", at.GetSectorId());
        Assert.True(Vector3.Distance(new Vector3(-1990, 0, 30), at.LocalCoordinates) < 0.01f);
        // The ship's world position equals its local coordinates, so the player's new sector now
        // sits at the world origin.
        Assert.True(Vector3.Distance(new Vector3(-1990, 0, 30), ship.transform.position) < 0.01f);

        var sectors = Sectors();
        var expected = new Dictionary<string, Vector3>();
        // Sector x = 1 is the origin, so x = 0 lands at −4000 and x = 2 at +4000, with z columns
        // at −4000, 0 and 4000.
        for (int x = 0; x <= 2; x++)
            for (int z = -1; z <= 1; z++)
                expected["sector_alpha_" + x + "_" + z] = new Vector3((x - 1) * 4000, 0, z * 4000);
        // Dictionary equality needs the same active names and exactly equal positions.
        Assert.Equal(expected, sectors.Values.Where(t => t.gameObject.activeSelf).ToDictionary(t => t.name, t => t.position));
        Assert.All(new[] { -1, 0, 1 }, z =>
        {
            Assert.False(sectors["sector_alpha_-1_" + z].gameObject.activeSelf); // left out of the 3x3
            Assert.Equal(0, sectors["sector_alpha_2_" + z].childCount);           // new, not in the save: empty
        });
        Assert.Equal(startObjects, sectors["sector_alpha_0_0"].childCount); // the start sector keeps its bodies and ships
        Assert.Same(sectors["sector_alpha_1_0"].GetComponent<GameSector>(), GameWorld.PlayerSector);
    }

    [Fact]
    public void Warp_NexusPullsShipIn_ThenCarriesItShrunkToTheDestinationSector()
    {
        var ship = StillStart();
        var nexus = Object.FindObjectOfType<WarpNexus>();
        ship.transform.position = nexus.transform.position + new Vector3(0, 0, 20); // inside the pull (30), outside the trigger (5)
        // Ten frames are enough to build velocity toward the nexus without reaching the trigger,
        // so no transition has begun yet.
        Sim.Frames(10);
        Assert.Null(GameManager.Transition);
        // The nexus lies at −z from the ship, so a pull shows as z velocity below −5.
        Assert.True(ship.Rigid.velocity.z < -5, "pull " + ship.Rigid.velocity);

        // Waits up to 2 s, or 120 frames, for the ship to reach the trigger and start the warp.
        While(() => GameManager.Transition == null, 2);
        Assert.IsType<WarpTransition>(GameManager.Transition);
        Assert.True(Vector3.Distance(nexus.Position, ship.transform.position) < nexus.triggerRadius + 1);

        float smallest = 1;
        // The smallest scale seen while the transition lasts is tracked, with a 25 s cap.
        While(() => GameManager.Transition != null, 25, () => smallest = Math.Min(smallest, ship.transform.localScale.x));
        Assert.Equal(0.1f, smallest, 0.001f);
        Assert.Equal(Vector3.one, ship.transform.localScale);
        Assert.Equal("sector_alpha_1_0", GameWorld.PlayerCoordinates.GetSectorId());
        // At the destination (0, -120), carried on past it by the warp's overshoot (80) in its heading (+x).
        Assert.True(Vector3.Distance(new Vector3(80, 0, -120), ship.transform.position) < 3, "arrived at " + ship.transform.position);
    }

    [Fact]
    public void Map_MiddleButtonTogglesMapMode_IconsFollowAtMapCoordinatesScaleAndFade()
    {
        StillStart();
        var cam = Player.Instance.cameraController;
        var edgedar = UIManager.Instance.edgedar.Fader;
        var icons = MapManager.Instance.mapContainer.GetComponentsInChildren<MapIcon>();
        Assert.Equal(9, icons.Length); // player, three ships, star, three planets, nexus

        // The middle mouse button toggles map mode. The edgedar is hidden at once and faded out
        // afterwards.
        Sim.Press(KeyCode.Mouse2);
        Assert.True(cam.IsMapMode && !edgedar.Visible);
        Sim.Seconds(0.5f);
        // Half a second in, the climb toward the map height of about 1000 is only partway, and the
        // map canvas alpha follows it.
        Assert.InRange(cam.Elevation, 200f, 800f);
        Assert.InRange(cam.mapCanvas.alpha, 0.05f, 0.95f); // fading in with height
        Sim.Seconds(3.5f);
        Assert.InRange(cam.Elevation, 990f, 1000f);
        Assert.Equal(1f, cam.mapCanvas.alpha);
        Assert.False(edgedar.gameObject.activeSelf); // faded out
        Assert.All(icons, i =>
        {
            Assert.True(Vector3.Distance(i.Persistent.SuperCoordinates.MapCoordinates, i.transform.position) < 0.001f, i.name);
            // The icon scale is 1 + Elevation / minGameElevation × mapScaling. With made-up values
            // of elevation 1000, minGameElevation 200 and mapScaling 0.5, it is 3.5.
            Assert.Equal(1 + cam.Elevation / cam.minGameElevation * i.mapScaling, i.transform.localScale.x, 0.1f);
        });

        // An icon whose object is gone fades out over two seconds.
        var raiderIcon = icons.OfType<ShipIcon>().Single(i => i.Persistent == Sim.Enemy("Raider"));
        Object.Destroy(raiderIcon.Persistent.gameObject);
        Sim.Seconds(1);
        // One second into the two-second fade, the tint alpha is about 0.5.
        Assert.Equal(0.5f, raiderIcon.visual.material.GetColor("_TintColor").a, 0.05f);

        Sim.Press(KeyCode.Mouse2);
        Assert.True(!cam.IsMapMode && edgedar.Visible);
        Sim.Seconds(5);
        // Back out of map mode, the camera settles at about 150 with the map hidden and the
        // edgedar fully shown.
        Assert.InRange(cam.Elevation, 150f, 150.5f);
        Assert.Equal(0f, cam.mapCanvas.alpha);
        Assert.Equal(1f, edgedar.Alpha);
    }

    [Theory]
    [InlineData(TeamId.LEGION, false)]
    [InlineData(TeamId.PLAYER, true)]
    public void ShipIcon_TakesEnemyOrFriendlyColourByDisposition(TeamId team, bool friendly)
    {
        Sim.Started();
        var raider = Sim.Enemy("Raider");
        var icon = MapManager.Instance.mapContainer.GetComponentsInChildren<ShipIcon>().Single(i => i.Persistent == raider);

        raider.Owner.teamId = team;
        // Reassigning Persistent makes the icon read the new team. Only the PLAYER team is
        // expected to give friendlyColor.
        icon.Persistent = raider;

        var teams = TeamManager.Instance;
        Assert.Equal(friendly ? teams.friendlyColor : teams.enemyColor, icon.visual.material.GetColor("_TintColor"));
    }

    [Fact]
    public void Edgedar_OffscreenShipsGetEdgeIcons_AndTabLockShowsReticuleClosingOnTarget()
    {
        var ship = StillStart();
        // One second lets the edgedar place and colour its icons.
        Sim.Seconds(1);
        foreach (var name in new[] { "Raider", "Scout", "Carrier" })
        {
            var target = Sim.Enemy(name);
            var icon = target.EdgedarTarget.Icon;
            var to = target.transform.position - ship.transform.position;
            Assert.True(icon.offscreen && icon.Visible, name);
            Assert.Equal(360f - 16, icon.RectTransform.anchoredPosition.y, 0.5f); // top edge, inset by half the 32 px icon
            // The arrow's z angle matches the direction's ground-plane angle, atan2(z, x) in
            // degrees, within 3 degrees.
            Assert.Equal(Mathf.Atan2(to.z, to.x) * Mathf.Rad2Deg, icon.directional.transform.eulerAngles.z, 3f);
            Assert.True(Gap(TeamManager.Instance.enemyColor, icon.icon.color) < 0.01f, name + " colour");
            // Alpha falls off as the square of the remaining range. At half of MAX_RANGE it is (1
            // − 0.5)² = 0.25.
            Assert.Equal(Mathf.Pow(1 - to.magnitude / EdgedarIcon.MAX_RANGE, 2), icon.GetComponent<CanvasGroup>().alpha, 0.02f);
        }

        // On screen, or within 10 units past its edge: no icon.
        Ship scout = Sim.Enemy("Scout"), carrier = Sim.Enemy("Carrier");
        scout.transform.position = new Vector3(-20, 0, 30);
        carrier.transform.position = new Vector3(0, 0, 92);
        Sim.Seconds(1);
        // The carrier at z = 92 is offscreen but near the screen, which hides its icon just as
        // being on screen does.
        Assert.True(!scout.EdgedarTarget.Icon.offscreen && carrier.EdgedarTarget.Icon.offscreen && carrier.EdgedarTarget.Icon.nearscreen);
        Assert.All(new[] { scout, carrier }, s => Assert.True(!s.EdgedarTarget.Icon.Visible && s.EdgedarTarget.Icon.GetComponent<CanvasGroup>().alpha == 0, s.name));

        // Tab locks the nearest enemy in missile range; the reticule fades in and shrinks onto it.
        var rect = (RectTransform)UIManager.Instance.edgedar.GetComponentInChildren<LockReticule>().transform;
        var image = rect.GetComponent<Image>();
        Sim.Press(KeyCode.Tab);
        // Of the two moved ships, the scout is the one locked as the nearest enemy in missile
        // range.
        Assert.Same(scout, UIManager.Instance.edgedar.MissileLock);
        Sim.Seconds(0.25f);
        Assert.InRange(image.color.a, 0.3f, 0.7f);
        Assert.InRange(rect.sizeDelta.x, 200f, 1900f);
        Sim.Seconds(0.75f);
        var centre = Camera.main.WorldToScreenPoint(scout.Position);
        float across = Math.Abs(Camera.main.WorldToScreenPoint(scout.Position + Vector3.right * scout.Radius).x - centre.x);
        Assert.Equal(1f, image.color.a);
        // `across` is the target's radius in pixels, so a 20 px radius gives a final size of (20 +
        // 2) × 2.5 = 55.
        Assert.Equal((across + 2) * 2.5f, rect.sizeDelta.x, 0.5f);
        // The reticule's anchored position is measured from the screen centre at (640, 360).
        Assert.True(Vector2.Distance(new Vector2(centre.x - 640, centre.y - 360), rect.anchoredPosition) < 1, "at " + rect.anchoredPosition);
    }

    [Fact]
    public void ValidateWorld_LeavesEverySectorChildAUniqueIdNamingItsOwnSector()
    {
        Sim.Started();
        var objects = InPlayerSector();
        var star = objects.OfType<Star>().Single();
        string starId = star.persistentId;
        // The ice planet copies the star's id, and the gas giant gets an id naming another sector.
        objects.OfType<IcePlanet>().Single().persistentId = starId;
        objects.OfType<GasGiantPlanet>().Single().persistentId = "Gas Giant::sector_alpha_1_1::42";

        // Sim.Log returns the log output written during the call.
        string log = Sim.Log(GameWorld.ValidateWorld);

        // After validation every id is distinct and names the object and its actual sector, 0_0.
        Assert.Equal(objects.Count, objects.Select(p => p.persistentId).Distinct().Count());
        Assert.All(objects, p => Assert.StartsWith(p.name + "::sector_alpha_0_0::", p.persistentId));
        // The star keeps its id, so the duplicate is the one given a new id.
        Assert.Equal(starId, star.persistentId);
        Assert.Contains("Duplicate persistent id", log);
        Assert.Contains("doesn't match actual sector", log);
    }

    [Theory]
    [InlineData("Station")]
    [InlineData("Raider")]
    public void EditorUpdate_ReplacesObjectWithCopyBuiltFromItsOwnSave(string name)
    {
        Sim.Started();
        var old = InPlayerSector().Single(p => p.name == name);
        var ship = old as Ship;
        // For the station, `ship` is null, so `layout` stays null and the module checks are
        // skipped.
        var layout = ship?.Modules.Select(m => m.coordinates + " " + m.name).OrderBy(s => s).ToList();
        // Each module is cut to a quarter of its health. The rebuilt copy coming back at full
        // health shows that the live damage was not carried over.
        foreach (var m in ship?.Modules ?? new ShipModule[0]) m.Health.current = m.Health.maxHealth / 4;
        string id = old.persistentId;
        var position = old.transform.position;

        old.EditorUpdate();
        // The id already resolves to the new copy before any frame runs.
        var copy = GameWorld.GetPersistent(id);
        Assert.NotSame(old, copy);
        Assert.Equal(name, copy.name);
        Assert.Equal(position, copy.transform.position);
        Assert.Same(GameWorld.PlayerSector.transform, copy.transform.parent);
        if (ship != null)
        {
            var rebuilt = (Ship)copy;
            Assert.Equal(layout, rebuilt.Modules.Select(m => m.coordinates + " " + m.name).OrderBy(s => s).ToList());
            Assert.All(rebuilt.Modules, m => Assert.Equal(m.Health.maxHealth, m.Health.current));
        }

        // The old object is gone only after the end-of-frame destroy, and then the sector and ship
        // list each hold one entry with that name.
        Sim.Frames(1);
        Assert.True(old == null && copy != null);
        Assert.Single(InPlayerSector(), p => p.name == name);
        if (ship != null) Assert.Single(GameWorld.Ships, s => s.name == name && s == copy);
    }

    [Fact]
    public void StreamingIn_SavedSectorIsRebuiltFromItsData_UnsavedOneComesEmpty()
    {
        var ship = Sim.Started();
        // The beacon sits at local (100, 50) in sector 2_0, which has saved data, while 2_1 has
        // none.
        var beacon = new LocationData { persistentId = "Beacon::sector_alpha_2_0::1", name = "Beacon", prefabName = "Waypoint", x = 100, z = 50, rotation = Quaternion.identity };
        GameManager.GameData.SetSectorData(new SectorData { sectorId = "sector_alpha_2_0", persistents = { beacon } });
        Assert.Null(GameManager.GameData.GetSectorData("sector_alpha_2_1"));

        // Entering sector 1_0 streams in 2_0, centred at x = 4000, so the beacon appears at 4000 +
        // 100 = 4100, z = 50.
        ship.transform.position = new Vector3(2010, 0, 0);
        Sim.Frames(1);

        var sectors = Sectors();
        var loaded = GameWorld.GetPersistent(beacon.persistentId);
        Assert.True(loaded != null && loaded.name == "Beacon");
        Assert.Same(sectors["sector_alpha_2_0"], loaded.transform.parent);
        Assert.Equal(new Vector3(4100, 0, 50), loaded.transform.position);
        Assert.Equal(1, sectors["sector_alpha_2_0"].childCount);
        Assert.Equal(0, sectors["sector_alpha_2_1"].childCount);
    }

    [Fact]
    public void WarpPhases_OutAndMoveBlockControls_InReleasesAndRestoresScale_ThenTransitionClears()
    {
        var ship = StillStart();
        var prefab = Object.FindObjectOfType<WarpNexus>().transitionPrefab;
        // The destination is set after the start, before any frame runs, and leads to sector -1_0.
        var warp = (WarpTransition)GameManager.StartTransition(prefab);
        warp.destination = new SuperCoordinates("alpha", -1, 0, 0, 0);
        // A second start while one is running returns null and logs, and the first warp goes on.
        string log = Sim.Log(() => Assert.Null(GameManager.StartTransition(prefab))); // one at a time
        Assert.Contains("Transition already in progress", log);

        // Each frame: does the warp block controls, the ship's scale and speed, and what W gave the engines.
        var frames = new List<(bool blocks, float scale, float speed, float thrust)>();
        Sim.Hold(KeyCode.W);
        // `warp != null` uses Unity's destroyed-object equality, so the loop ends when the
        // transition object is destroyed.
        While(() => warp != null, 25, () => frames.Add((warp != null && warp.BlocksControls, ship.transform.localScale.x, ship.Rigid.velocity.magnitude, ship.Engines.ThrustImpulse)));
        Sim.Release(KeyCode.W);

        Assert.True(warp == null && GameManager.Transition == null, "the warp did not end");
        // The blocked frames are the leading run. After the first unblocked frame none may block
        // again.
        var blocked = frames.TakeWhile(f => f.blocks).ToList();
        var released = frames.Skip(blocked.Count).ToList();
        Assert.DoesNotContain(released, f => f.blocks);
        // WARP_OUT shrinks to the warp scale, then MOVE flies at top speed, both with the engines untouched.
        Assert.All(blocked.Zip(blocked.Skip(1)), p => Assert.True(p.Second.scale <= p.First.scale));
        Assert.Equal(0.1f, blocked.Last().scale, 0.001f);
        // The MOVE phase peaks at a speed of 300.
        Assert.Equal(300f, blocked.Max(f => f.speed), 0.5f);
        Assert.All(blocked, f => Assert.Equal(0f, f.thrust));
        // WARP_IN gives the controls back and grows the ship back to full size.
        Assert.True(released.Count > 10);
        // The first released frame is left out of the thrust check, and after it W gives full
        // thrust.
        Assert.All(released.Skip(1), f => Assert.Equal(1f, f.thrust));
        Assert.All(released.Zip(released.Skip(1)), p => Assert.True(p.Second.scale >= p.First.scale));
        Assert.Equal(Vector3.one, ship.transform.localScale);
        Assert.Equal("sector_alpha_-1_0", GameWorld.PlayerCoordinates.GetSectorId());
    }
}
