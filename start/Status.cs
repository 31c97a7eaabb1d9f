/*
 * Builds the text the host prints for the status command by reading the live scene: Demo
 * summarises the example grid, and Text covers the full game. Text writes one line per area,
 * covering time, the player ship, sector, other ships with their screen position, drops, drones,
 * bodies and sectors, camera and map icons, edge radar, lock reticule, HUD, station screen and
 * shipyard. Some of these lines are left out while their objects are absent or hidden. Fields the
 * game keeps private are read by reflection. The sounds line lists what AudioSource recorded and
 * then clears that record, so the next status shows only sounds played after this one.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

// The screen's stand-in: what a player would read off the screen, as text.
public static class Status
{
    /// <summary>
    /// Formats with at most two decimals in invariant culture, dropping trailing zeros: 2f prints
    /// "2", 1.5f prints "1.5" and 3.14159f prints "3.14".
    /// </summary>
    static string F(float v) { return v.ToString("0.##", CultureInfo.InvariantCulture); }
    /// <summary>
    /// Only x and z are printed, so (1, 2, 3) shows as "(1, 3)".
    /// </summary>
    static string V(Vector3 v) { return "(" + F(v.x) + ", " + F(v.z) + ")"; }
    static string P(Vector2 p) { return F(p.x) + " " + F(p.y); }
    static RectTransform Rect(Component c) { return (RectTransform)c.transform; }

    static string Name(Component c) { return c != null ? c.name : "none"; }
    static string Selected(ShipModule m) { return m != null ? m.name + " " + m.coordinates + " turned " + m.Rotation : "none"; }

    // What the screen shows but the game keeps to itself.
    static T Private<T>(object o, string field)
    {
        // GetField searches only non-public instance fields of the object's runtime type; if the
        // field isn't found, it returns null and GetValue throws.
        return (T)o.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
    }

    /// <summary>
    /// Picks whichever of red and green is stronger; when they are equal, as in white (1,1,1),
    /// yellow or pure blue, it reports "white".
    /// </summary>
    static string Tint(Color c) { return c.r > c.g ? "red" : c.g > c.r ? "green" : "white"; }

    // The demo's screen: the tinted cells, the pointer's cell and the background tasks.
    public static string Demo()
    {
        var grid = Object.FindObjectOfType<ExampleGrid>();
        // A cell counts as tinted when its colour differs from the grid's normal colour, and it is
        // listed by its axial coordinates as "x,y".
        var tinted = grid.AllCells.Where(c => c.Color != grid.normalColor).Select(c => c.Coordinates.axialX + "," + c.Coordinates.axialY);
        return "frame " + Time.frameCount + " cells " + grid.AllCells.Count + " tinted " + string.Join(" ", tinted) + "\n"
            + "tasks " + GameTaskManager.Instance.taskCount + " lumpy " + Object.FindObjectsOfType(typeof(LumpyTask)).Length + "\n";
    }

    public static string Text()
    {
        var s = new StringBuilder();
        s.AppendLine("frame " + Time.frameCount + " time " + F(Time.time) + " scale " + F(Time.timeScale) + " context " + GameManager.Context);
        var ship = Player.PlayerShip;
        if (ship != null)
        {
            var alive = ship.Modules.Where(m => m.IsAlive).Select(m => m.name);
            s.AppendLine("player " + V(ship.transform.position) + " heading " + F(ship.transform.eulerAngles.y)
                + " speed " + F(ship.Rigid.velocity.magnitude) + " energy " + F(ship.Reactor.Energy) + "/" + F(ship.Reactor.MaxEnergy)
                + " hull " + F(ship.hullIntegrity) + " crew " + ship.Resources.Crew + " missiles " + ship.Resources.Missiles
                + " scale " + F(ship.Scale) + " plasma " + ship.Stats.GetStatValue(Stat.PLASMA_DAMAGE));
            s.AppendLine("  modules " + string.Join(", ", alive));
        }
        else s.AppendLine("player none");
        // The sector line needs both the ship list and the player's coordinates to be set.
        if (GameWorld.Instance.shipList != null && GameWorld.PlayerCoordinates != null)
            s.AppendLine("sector " + GameWorld.PlayerCoordinates);
        // Covers every non-null ship except the player's, giving its team, its screen position
        // through the main camera, and " ai" while its AI component is enabled.
        foreach (var other in GameWorld.Ships.Where(o => o != null && o != ship))
        {
            var screen = Camera.main.WorldToScreenPoint(other.transform.position);
            s.AppendLine("ship " + other.name + " " + other.Owner.teamId + " " + V(other.transform.position)
                + " modules " + other.Modules.Count(m => m.IsAlive) + " screen " + F(screen.x) + " " + F(screen.y)
                + (other.AI.enabled ? " ai" : ""));
        }
        var drops = ((Drop[])Object.FindObjectsOfType(typeof(Drop))).Select(d => d.name + " " + V(d.transform.position));
        s.AppendLine("drops " + string.Join(", ", drops));
        // Stripping "(Clone)" shows instantiated drones under their source name.
        var drones = ((Drone[])Object.FindObjectsOfType(typeof(Drone))).Select(d => d.name.Replace("(Clone)", "") + " "
            + d.GetComponent<Owner>().teamId + " " + V(d.transform.position));
        s.AppendLine("drones " + string.Join(", ", drones));
        if (GameWorld.PlayerCoordinates != null)
        {
            var sector = GameWorld.PlayerSector;
            // Only direct children of the current sector that aren't ships are listed; deeper
            // descendants are skipped.
            var bodies = sector.GetComponentsInChildren<PersistentObject>().Where(p => !(p is Ship) && p.transform.parent == sector.transform);
            s.AppendLine("bodies " + string.Join(", ", bodies.Select(b => b.name + " " + V(b.transform.position))));
            s.AppendLine("sectors " + string.Join(" ", GameWorld.Instance.GetComponentsInChildren<GameSector>().Select(g => g.name.Replace("sector_", "") + V(g.transform.position))));
        }
        var cam = Player.Instance.cameraController;
        var icons = MapManager.Instance.mapContainer.GetComponentsInChildren<MapIcon>();
        s.AppendLine("camera " + V(cam.gameCamera.transform.position) + " elevation " + F(cam.Elevation) + (cam.IsMapMode ? " map" : "")
            + " map alpha " + F(cam.mapCanvas.alpha) + " icons " + string.Join(", ", icons.Select(i => i.GetType().Name + "@" + V(i.transform.position) + " x" + F(i.transform.localScale.x)
                + (i is ShipIcon ? " " + Tint(i.visual.material.GetColor("_TintColor")) : ""))));
        var edgedar = UIManager.Instance.edgedar;
        s.AppendLine("edgedar " + (edgedar.Fader.Visible ? "shown" : "hidden") + " " + string.Join(", ", edgedar.GetComponentsInChildren<EdgedarIcon>()
            .Where(i => i.target != null && i.GetComponent<CanvasGroup>().alpha > 0)
            .Select(i => i.target.name + " at " + P(Rect(i).anchoredPosition) + " alpha " + F(i.GetComponent<CanvasGroup>().alpha) + " " + Tint(i.icon.color))));
        var reticule = edgedar.GetComponentInChildren<LockReticule>();
        // The reticule line appears only while the reticule's image alpha is above 0.
        if (reticule != null && reticule.GetComponent<Image>().color.a > 0)
            s.AppendLine("reticule at " + P(Rect(reticule).anchoredPosition) + " size " + F(Rect(reticule).sizeDelta.x) + " alpha " + F(reticule.GetComponent<Image>().color.a));
        var hud = Object.FindObjectOfType<ShipStats>();
        var res = Object.FindObjectOfType<ResourceHud>();
        var fps = Object.FindObjectOfType<DevUtil>();
        // Once a ShipStats exists, this line also reads ResourceHud and DevUtil, so both must be
        // in the scene as well.
        if (hud != null)
            s.AppendLine("hud energy " + F(hud.energyBar.fill.fillAmount) + " hull " + F(hud.hullBar.fill.fillAmount)
                + " crew " + res.crewText.text + " missiles " + res.missileText.text + " " + fps.fpsDisplay.text
                + " tutorial " + F(UIManager.Instance.tutorialScreen.alpha));
        var station = UIManager.Instance.stationScreen;
        // Reported only while the station panel is active. A '*' after an area name marks a nav
        // button that isn't interactable.
        if (station != null && station.panel.gameObject.activeSelf)
        {
            var yard = station.shipyard;
            s.AppendLine("station " + (station.CurrentArea != null ? station.CurrentArea.areaName : "none") + " title '" + station.areaTitle.text + "'"
                + " buttons " + string.Join(" ", new StationScreen[] { station.command, station.research, yard }.Select(a => a.areaName + (a.navButton.interactable ? "" : "*")))
                + " shipyard ship " + (yard.Ship != null ? V(yard.Ship.transform.position) + " scale " + F(yard.Ship.Scale) : "none"));
            // Shipyard details need the yard to be active in the hierarchy; the selected module
            // and the hovered cell come from its private fields.
            if (yard.gameObject.activeInHierarchy)
                s.AppendLine("shipyard list " + string.Join(", ", yard.moduleListContainer.GetComponentsInChildren<ModuleSelection>().Select(m => m.moduleName.text))
                    + " | build " + Name(yard.BuildSelection) + " selected " + Selected(Private<ShipModule>(yard, "_selectedShipModule"))
                    + " hover " + Name(Private<ShipGridCell>(yard, "_mouseCell")) + " light " + V(Shipbuilder.Instance.shipLight.transform.position));
        }
        // Repeats are grouped, so three plays of one clip print as "name x3", in order of first
        // play.
        s.AppendLine("sounds " + string.Join(", ", AudioSource.Played.GroupBy(n => n).Select(g => g.Key + (g.Count() > 1 ? " x" + g.Count() : ""))));
        AudioSource.Played.Clear();
        return s.ToString();
    }
}
