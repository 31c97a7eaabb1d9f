/*
 * Drives the station and shipyard with simulated keys, pointer and time, then checks the game
 * context, the pause easing, the ship's parking and restore, the area titles and module edits.
 * OpenStation, OpenShipyard and Point are shared helpers that the rule-test classes below also
 * call. Each helper waits enough simulated time for the SHOW clip and the 0.4 s area switch, so
 * callers see a finished screen. Every test begins with Sim.Started or Sim.Build, and the helpers
 * assume a started scene.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

using Object = UnityEngine.Object;

// Station and shipyard, played on the game scene the start program builds.
public class StationTests
{
    // F10, then past the SHOW clip (0.3 s) and the pause's easing: the Command area is open.
    internal static StationUI OpenStation()
    {
        // OpenStation does not start the scene itself, so callers must run Sim.Started first.
        Sim.Press(KeyCode.F10);
        Sim.Seconds(1);
        return UIManager.Instance.stationScreen;
    }

    internal static ShipyardScreen OpenShipyard()
    {
        var station = OpenStation();
        // SendMessage reaches the handler by name, including a non-public one. The half second
        // covers the 0.4 s area switch.
        station.SendMessage("OpenShipyard");
        Sim.Seconds(0.5f);
        return station.shipyard;
    }

    // Puts the pointer over grid cell (c, r) as seen through the shipyard's camera texture.
    internal static ShipGridCell Point(ShipyardScreen yard, int c, int r)
    {
        var cell = yard.shipGrid.GetCell(c, r);
        var v = yard.cameraTexture.sourceCamera.WorldToViewportPoint(cell.transform.position);
        // The viewport point (0 to 1) is mapped into a 400 px square centred at (640, 360). For
        // example, v = (0.75, 0.5) gives the pointer (740, 360).
        Input.mousePosition = new Vector3(640 + (v.x - 0.5f) * 400, 360 + (v.y - 0.5f) * 400, 0);
        // One frame lets the yard read the new pointer position before the caller clicks or checks
        // the hover.
        Sim.Frames(1);
        return cell;
    }

    static float TotalHealth(Ship ship)
    {
        // totalHealth is a non-public instance field, so it is read by reflection. The unboxing
        // cast needs the field to be a float exactly, or it throws.
        return (float)typeof(Ship).GetField("totalHealth", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ship);
    }

    [Fact]
    public void Station_F10PausesAndParksShip_AreasOpenInTurn_CloseRestoresShip()
    {
        var ship = Sim.Started();
        var station = UIManager.Instance.stationScreen;
        // Moving and turning for a second, plus a scale of 1.5, make the saved pose differ from
        // the parked one, so a restore can be told apart from a reset.
        Sim.Hold(KeyCode.W, KeyCode.D);
        Sim.Seconds(1);
        Sim.Release(KeyCode.W, KeyCode.D);
        ship.Scale = 1.5f;
        var pose = (ship.transform.position, ship.transform.rotation, ship.Rigid.constraints);
        // Cleared so that the Contains check sees only sounds from opening the station.
        AudioSource.Played.Clear();

        // The asserts below run with no waiting after the press, so context, grid, panel, parking
        // and scale all change on F10 itself.
        Sim.Press(KeyCode.F10);
        Assert.Equal(GameManager.GameContext.STATION, GameManager.Context);
        Assert.True(Shipbuilder.IsGridActive);
        Assert.True(station.panel.gameObject.activeSelf);
        Assert.Contains("UI OPEN_STATION", AudioSource.Played);
        Assert.Equal(Shipbuilder.Instance.transform.position, ship.transform.position);
        Assert.Equal(1f, ship.Scale);
        Assert.Equal(RigidbodyConstraints.FreezeAll, ship.Rigid.constraints);
        // The title stays empty until the default area opens after SHOW.
        Assert.Equal("", station.areaTitle.text);

        Sim.Seconds(0.1f);
        Assert.InRange(Time.timeScale, 0.5f, 0.95f); // easing toward 0
        Sim.Seconds(0.25f); // SHOW has ended: the default area opened at once
        Assert.Equal("Command", station.areaTitle.text);
        // The open area's nav button is made non-interactable, which marks it as the current area.
        Assert.False(station.command.navButton.interactable);
        Sim.Seconds(0.3f);
        // After 0.1 + 0.25 + 0.3 = 0.65 s the pause has reached a full stop.
        Assert.Equal(0f, Time.timeScale);

        // The old area's button is enabled at once, while the new title only appears after the
        // switch delay.
        station.SendMessage("OpenShipyard");
        Assert.True(station.command.navButton.interactable);
        Sim.Seconds(0.5f);
        Assert.Equal("Shipyard", station.areaTitle.text);
        Assert.False(station.shipyard.navButton.interactable);

        // Context, scale, pose and constraints come back at once on close, but the panel stays
        // active until the HIDE clip ends.
        station.SendMessage("CloseStation");
        Assert.Equal(GameManager.GameContext.IN_GAME, GameManager.Context);
        Assert.Equal(1.5f, ship.Scale);
        Assert.True(Vector3.Distance(pose.position, ship.transform.position) < 0.001f);
        Assert.True(Quaternion.Angle(pose.rotation, ship.transform.rotation) < 0.01f);
        Assert.Equal(pose.constraints, ship.Rigid.constraints);
        Assert.False(Shipbuilder.IsGridActive);
        Assert.True(station.panel.gameObject.activeSelf);
        Sim.Seconds(0.35f); // HIDE has ended
        Assert.False(station.panel.gameObject.activeSelf);

        // Opened again while time still eases back, and closed: time returns to full speed.
        Assert.InRange(Time.timeScale, 0.1f, 0.9f);
        Sim.Press(KeyCode.F10);
        Sim.Seconds(1);
        station.SendMessage("CloseStation");
        Sim.Seconds(1);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void SectorStart_OpenStation_OpensStationAtTheStart()
    {
        // Sim.Build gives the scene without starting it, so the flag is set before any time runs.
        // One second later the station is open with the player's ship parked at the Shipbuilder.
        Sim.Build();
        Object.FindObjectOfType<SectorStart>().openStation = true;
        Sim.Seconds(1);

        Assert.Equal(GameManager.GameContext.STATION, GameManager.Context);
        Assert.Equal(Shipbuilder.Instance.transform.position, Player.PlayerShip.transform.position);
        Assert.Equal("Command", UIManager.Instance.stationScreen.areaTitle.text);
    }

    [Fact]
    public void Shipyard_ListsModules_HoverHighlights_BuildsTurnsAndDeletes_NavHoverSounds()
    {
        var ship = Sim.Started();
        var yard = OpenShipyard();
        var entries = yard.moduleListContainer.GetComponentsInChildren<ModuleSelection>();
        // Both lists are sorted before comparing, so order does not matter, but each prefab name
        // must appear exactly as often as a list entry.
        Assert.Equal(Shipbuilder.Factory.prefabs.Select(p => p.GetComponent<ShipModule>().moduleName).OrderBy(n => n),
            entries.Select(e => e.moduleName.text).OrderBy(n => n));

        var cell = Point(yard, 2, 0); // empty, beside the turret at (1, 0)
        // The 0.3 s lets the hover outline and the ship light settle on the cell.
        Sim.Seconds(0.3f);
        Assert.Equal(yard.hoverOutline, cell.outline.GetComponent<Image>().color);
        var light = Shipbuilder.Instance.shipLight.transform.position;
        Assert.True(Vector3.Distance(Sim.Flat(cell.transform.position), Sim.Flat(light)) < 0.05f, "light at " + light);

        entries.Single(e => e.moduleName.text == "Armor").SendMessage("OnSelect");
        Assert.Equal("Armor", yard.BuildSelection.name);
        int count = ship.Modules.Count;
        // The click builds at the hovered cell, and HexCoordinates(2, 0) is the same (c, r) given
        // to Point.
        yard.SendMessage("OnClick");
        var built = ship.GetModuleAt(new HexCoordinates(2, 0));
        Assert.Equal("Armor", built.name);
        Assert.Equal(count + 1, ship.Modules.Count);
        // The total must match the sum of maxHealth after a build, so building recounts the ship's
        // health.
        Assert.Equal(ship.Modules.Sum(m => m.Health.maxHealth), TotalHealth(ship));

        Sim.Press(KeyCode.RightBracket); // the new module is the selection
        // One right bracket turns the module by +60. Two left brackets then go 60, 0, 300, so the
        // rotation wraps in 60-degree steps.
        Assert.Equal(60, built.Rotation);
        Sim.Press(KeyCode.LeftBracket);
        Sim.Press(KeyCode.LeftBracket);
        Assert.Equal(300, built.Rotation);
        Sim.Press(KeyCode.Delete);
        // Unity destroys objects at the end of a frame. After this frame, `built == null` is true
        // through Unity's overloaded equality.
        Sim.Frames(1);
        Assert.Null(ship.GetModuleAt(new HexCoordinates(2, 0)));
        Assert.True(built == null);
        Assert.Equal(count, ship.Modules.Count);

        AudioSource.Played.Clear();
        // Hovering the nav button of the area already open plays only "UI MISSING".
        yard.navButton.SendMessage("OnPointerEnter");
        Assert.Equal(new[] { "UI MISSING" }, AudioSource.Played);
    }
}

// ShipyardScreen.OnClick and the Delete key: occupied cells select, removal takes the cut-off modules.
public class ShipyardRuleTests
{
    [Fact]
    public void ClickOnOccupiedCell_WithBuildSelection_SelectsRatherThanBuilds()
    {
        var ship = Sim.Started();
        var yard = StationTests.OpenShipyard();
        var reactor = ship.GetModuleAt(new HexCoordinates(0, -1));
        // The child count is kept to prove that the click instantiated nothing.
        int children = ship.moduleContainer.childCount;
        // The build selection is set directly, not through the module list.
        yard.BuildSelection = Shipbuilder.Factory.prefabs.Single(p => p.name == "Armor").GetComponent<ShipModule>();

        StationTests.Point(yard, 0, -1);
        yard.SendMessage("OnClick");
        Sim.Frames(1);

        Assert.Same(reactor, ship.GetModuleAt(new HexCoordinates(0, -1)));
        Assert.Equal(children, ship.moduleContainer.childCount);
        // The clicked reactor became the selection, so the bracket turns it rather than a built
        // module.
        Sim.Press(KeyCode.RightBracket);
        Assert.Equal(60, reactor.Rotation);
    }

    [Fact]
    public void Delete_RemovesSelectionAndModulesItCutOffFromBridge()
    {
        var ship = Sim.Started();
        var yard = StationTests.OpenShipyard();
        var reactor = ship.GetModuleAt(new HexCoordinates(0, -1));
        // The cargo at (0, -2) is expected to go with the reactor, and the seven names left show
        // nothing else was removed.
        var cargo = ship.GetModuleAt(new HexCoordinates(0, -2));

        StationTests.Point(yard, 0, -1);
        yard.SendMessage("OnClick");
        Sim.Press(KeyCode.Delete);
        Sim.Frames(1);

        Assert.True(reactor == null && cargo == null);
        Assert.Equal(new[] { "Armor", "Bridge", "Engine", "Engine", "Missile Bay", "Turret", "Turret" },
            ship.Modules.Select(m => m.name).OrderBy(n => n));
        // The total health is recounted, so the hull of the smaller, undamaged ship stays whole.
        UIManager.Instance.stationScreen.CloseStation();
        Sim.Frames(1);
        // Compared to 2 decimal places.
        Assert.Equal(1f, ship.hullIntegrity, 2);
    }
}

// StationUI.CurrentArea: a switch closes the open area and opens the next 0.4 s later in real time.
public class StationAreaRuleTests
{
    [Fact]
    public void AreaSwitch_TitleEmptyBeforePointFourRealSeconds_SetAfter_WhilePaused()
    {
        Sim.Started();
        var station = StationTests.OpenStation();
        // Time is already stopped here, so the 0.4 s area delay below has to run on unscaled time.
        Assert.Equal(0f, Time.timeScale);

        station.SendMessage("OpenResearch");
        Assert.Equal("", station.areaTitle.text);
        // At 0.35 s the switch is still short of 0.4 s. At 0.45 s it has passed.
        Sim.Seconds(0.35f);
        Assert.Equal("", station.areaTitle.text);
        Sim.Seconds(0.1f);
        Assert.Equal("Research", station.areaTitle.text);
        Assert.False(station.research.navButton.interactable);
    }
}
