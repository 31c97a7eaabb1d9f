/*
 * Builds a whole scene from code and then starts it. The constructor names the physics layers and
 * makes an inactive holder for prefabs, Root makes inactive top-level objects and records them,
 * and Build or BuildDemo activates all those roots together at the end. BuildGame runs in a fixed
 * order because later steps read fields that earlier ones set. Most world objects are built twice,
 * once as a prefab for loads and once placed in the starting sector, and the prefabs are collected
 * in managerPrefabs for the PrefabManager's factory.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Builds the game scene and its prefabs in code, as the engine would load them: prefabs under one
// inactive holder, the scene's own objects built inactive and then activated together.
public class GameScene
{
    /// <summary>
    /// Layer indices serve both for go.layer and for bit masks, where a mask is 1 shifted left by
    /// the index: ShipLayer gives 1 &lt;&lt; 8 = 256 and GridLayer gives 8192.
    /// </summary>
    public const int ShipLayer = 8, ObstacleLayer = 9, DroneLayer = 10, MissileLayer = 11, DropLayer = 12, GridLayer = 13;

    /// <summary>
    /// Holds every top-level object Root made, in creation order. Build and BuildDemo pass these to
    /// Engine.Activate, and BuildStation searches them by name for the Shipbuilder.
    /// </summary>
    readonly List<GameObject> roots = new List<GameObject>();
    readonly Transform prefabs;
    /// <summary>
    /// Module prefabs keyed by kind, filled by BuildModulePrefabs and later added to the
    /// Shipbuilder's factory; if a kind is assigned twice, the later one is kept.
    /// </summary>
    readonly Dictionary<string, GameObject> modules = new Dictionary<string, GameObject>();
    /// <summary>
    /// These prefabs go to the PrefabManager's factory. BuildGame copies the list once with
    /// AddRange, so anything added after that copy is not seen.
    /// </summary>
    public readonly List<GameObject> managerPrefabs = new List<GameObject>();

    public GameScene()
    {
        Engine.Reset();
        LayerMask.SetLayerName(ShipLayer, "Ship");
        LayerMask.SetLayerName(ObstacleLayer, "Obstacle");
        LayerMask.SetLayerName(DroneLayer, "Drone");
        LayerMask.SetLayerName(MissileLayer, "Missile");
        LayerMask.SetLayerName(DropLayer, "Drop");
        LayerMask.SetLayerName(GridLayer, "Grid");
        var holder = new GameObject("Prefabs");
        // The holder is deactivated before any prefab is parented to it, so each prefab is
        // inactive from the moment it is attached.
        holder.SetActive(false);
        prefabs = holder.transform;
    }

    // Builds the game scene and starts it: every object gets Awake and OnEnable.
    public static GameScene Build()
    {
        var scene = new GameScene();
        scene.BuildGame();
        // Activation runs only after the whole scene is built, so every root wakes with its fields
        // already filled in.
        Engine.Activate(scene.roots.ToArray());
        return scene;
    }

    // ---- shapes that repeat

    public GameObject Root(string name, params Type[] components)
    {
        // The object is created inactive and recorded in roots, and it stays inactive until Build
        // or BuildDemo activates all roots together.
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var t in components) go.AddComponent(t);
        roots.Add(go);
        return go;
    }

    public static GameObject Child(Transform parent, string name, params Type[] components)
    {
        // Only RectTransform goes to the constructor, so a UI object gets its rect transform at
        // creation and later casts to RectTransform succeed. Every other type is added after
        // parenting.
        var go = new GameObject(name, Array.FindAll(components, t => t == typeof(RectTransform)));
        // Passing false keeps the local values, so a child starts at its parent's origin.
        go.transform.SetParent(parent, false);
        foreach (var t in components)
            if (t != typeof(RectTransform)) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// A prefab is a child of the inactive holder, so its components are added while it is
    /// inactive.
    /// </summary>
    public GameObject Prefab(string name, params Type[] components) { return Child(prefabs, name, components); }

    public static T Add<T>(GameObject go, Action<T> init = null) where T : Component
    {
        // Returns the component already on the object if there is one, otherwise adds it. This
        // lets Add configure a component that was already listed in Child or Prefab, and init runs
        // in both cases.
        var c = go.GetComponent<T>() ?? go.AddComponent<T>();
        init?.Invoke(c);
        return c;
    }

    public static Material Art(Color color) { return new Material(color); }

    /// <summary>
    /// The clip is mono at 44100 samples a second: the default one second gives 44100 samples, and
    /// 0.5 seconds would give 22050 after the int cast.
    /// </summary>
    public static AudioClip Clip(string name, float seconds = 1f) { return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false); }

    static Rigidbody Body(GameObject go, float mass = 1f, float drag = 0f)
    {
        // Motion stays on the horizontal plane: gravity is off, the Y position is frozen, and only
        // rotation about Y is free. Callers that need other constraints overwrite them on the
        // returned rigidbody.
        return Add<Rigidbody>(go, r =>
        {
            r.mass = mass;
            r.drag = drag;
            r.useGravity = false;
            r.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        });
    }

    static ParticleSystem Particles(Transform parent, string name, int burst, float rate, bool loop)
    {
        // Lifetime and duration are half a second for every system. Effects pass a burst with rate
        // 0 and no loop, while thrust, smoke and fire pass burst 0, a rate and loop.
        return Add<ParticleSystem>(Child(parent, name), p => { p.burst = burst; p.rate = rate; p.loop = loop; p.startLifetime = 0.5f; p.duration = 0.5f; });
    }

    /// <summary>
    /// Child gives the label a RectTransform so that it can be laid out as UI under a canvas.
    /// </summary>
    static Text Label(Transform parent, string name) { return Add<Text>(Child(parent, name, typeof(RectTransform))); }

    static TextMeshProUGUI TmpLabel(Transform parent, string name) { return Add<TextMeshProUGUI>(Child(parent, name, typeof(RectTransform))); }

    // ---- the demo scene: the hex grid demo and the background-task load test

    public static GameScene BuildDemo()
    {
        var scene = new GameScene();
        var cam = scene.Root("Main Camera", typeof(Camera));
        cam.tag = "MainCamera";
        // The camera sits 15 units up and is pitched 90 degrees to look straight down on the grid.
        cam.transform.position = new Vector3(0, 15, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        var cell = scene.Prefab("Example Cell", typeof(ExampleCell), typeof(SphereCollider));
        // A radius of 0.58 gives each cell a collider for the mouse events ExampleCell handles.
        // The Shipbuilder's grid cell uses the same radius.
        cell.GetComponent<SphereCollider>().radius = 0.58f;
        Add<MeshRenderer>(Child(cell.transform, "Hex"), r => r.sharedMaterial = Art(Color.white));
        // The Label child carries a Canvas so that the coordinate text ExampleCell writes in Start
        // has one to render in.
        cell.GetComponent<ExampleCell>().coordinateText = Label(Child(cell.transform, "Label", typeof(RectTransform), typeof(Canvas)).transform, "Coordinates");
        // The grid holds the cell prefab and the hover colour that ExampleCell applies. Its
        // spacing of 0.866 matches the column spacing BuildShip uses for modules.
        Add<ExampleGrid>(scene.Root("Example Grid"), g =>
        {
            g.cellPrefab = cell.GetComponent<ExampleCell>();
            g.horizontalSpacing = 0.866f;
            g.hoverColor = new Color(1, 0.5f, 0);
        });
        scene.Root("GameTaskManager", typeof(GameTaskManager));
        // A LumpyTaskMaker with 2 tasks runs beside the GameTaskManager root for the
        // background-task load test.
        Add<LumpyTaskMaker>(scene.Root("Lumpy Task Maker"), m => m.tasks = 2);
        // The demo skips BuildGame and activates its own roots, just as Build does.
        Engine.Activate(scene.roots.ToArray());
        return scene;
    }

    // ---- the game scene

    public GameWorld world;
    /// <summary>
    /// Other code reads these after Build: the world and the starting sector, the player ship
    /// prefab, both factories and the hull integrity technology.
    /// </summary>
    public GameSector startSector;
    public Ship playerShipPrefab;
    public PrefabFactory prefabFactory;
    public PrefabFactory moduleFactory;
    public Technology hullIntegrity;

    void BuildGame()
    {
        // Order matters here. The map icons must exist before ships and bodies take shipIcon,
        // edgedarIcon and planetIcon, and module prefabs must exist before BuildEffectPrefabs,
        // which reads the moduleExplosion made while building projectiles.
        BuildMapPrefabs();
        BuildModulePrefabs();
        BuildEffectPrefabs();
        // The player ship is built only as a prefab, with 12 crew and 2 missiles. Each layout
        // entry pairs a module kind with its hex column and row.
        playerShipPrefab = BuildShip(prefabs, "Player Ship", TeamId.PLAYER, new[]
        {
            ("Bridge", 0, 0), ("Turret", 0, 1), ("Turret", 1, 0), ("Armor", -1, 0), ("Missile Bay", 0, 2),
            ("Reactor", 0, -1), ("Engine", -1, -1), ("Engine", 1, -1), ("Cargo", 0, -2),
        }, 12, 2);
        // Only the player ship gets a CargoSystem. Its map icon, set to shipIcon by BuildShip, is
        // cleared here because MapManager is given playerShipIcon instead.
        Add<CargoSystem>(playerShipPrefab.gameObject);
        playerShipPrefab.mapIcon = null;
        managerPrefabs.Add(playerShipPrefab.gameObject);

        var gm = Root("GameManager", typeof(GameManager));
        gm.GetComponent<GameManager>().transitories = Child(gm.transform, "Transitories").transform;

        var sectorPrefab = Prefab("Sector", typeof(GameSector));
        var worldGo = Root("GameWorld", typeof(GameWorld));
        world = worldGo.GetComponent<GameWorld>();
        // The sector prefab becomes the world's default, while the starting sector is a placed
        // child named sector_alpha_0_0.
        world.defaultSectorPrefab = sectorPrefab.GetComponent<GameSector>();
        startSector = Child(worldGo.transform, "sector_alpha_0_0", typeof(GameSector)).GetComponent<GameSector>();
        startSector.playerStart = new Vector3(0, 0, 0);
        // Each EnemyShip call builds a prefab and a placed ship. The Raider's extra step runs on
        // both, so each copy gets its own avoid and intercept visualizers.
        EnemyShip("Raider", new Vector3(40, 0, 220), new[]
        {
            ("Bridge", 0, 0), ("Turret", 0, 1), ("Turret", 1, 0), ("Armor", -1, 0), ("Armor", -1, 1),
            ("Reactor", 0, -1), ("Engine", -1, -1), ("Engine", 1, -1),
        }, ship =>
        {
            ship.AI.visualizeVectors = true;
            ship.AI.avoidVis = Child(ship.transform, "Avoid Vector", typeof(LineRenderer), typeof(VectorVisualizer)).GetComponent<VectorVisualizer>();
            ship.AI.interceptVis = Child(ship.transform, "Intercept Vector", typeof(LineRenderer), typeof(VectorVisualizer)).GetComponent<VectorVisualizer>();
        });
        EnemyShip("Scout", new Vector3(-100, 0, 260), new[] { ("Bridge", 0, 0), ("Turret", 0, 1), ("Missile Bay", 1, 0), ("Reactor", 0, -1), ("Engine", 0, -2) });
        // carrier is the placed ship, not the prefab, so the waypoints below are added only to the
        // placed copy's AI.
        var carrier = EnemyShip("Carrier", new Vector3(200, 0, 300), new[]
        {
            ("Bridge", 0, 0), ("Fighter Bay", 0, 1), ("Armor", -1, 0), ("Armor", 1, 0), ("Reactor", 0, -1), ("Engine", -1, -1), ("Engine", 1, -1),
        });
        BuildBodies();
        // This is the prefab the two placed waypoints name as their prefabName, kept for loads.
        managerPrefabs.Add(Prefab("Waypoint", typeof(PersistentLocation)));
        foreach (var (id, position) in new[] { ("A", new Vector3(200, 0, 300)), ("B", new Vector3(300, 0, 200)) })
        {
            var waypoint = Child(startSector.transform, "Waypoint " + id, typeof(PersistentLocation)).GetComponent<PersistentLocation>();
            waypoint.prefabName = "Waypoint";
            // The id joins the waypoint's name, the starting sector's object name and a trailing
            // 1, for example Waypoint A::sector_alpha_0_0::1.
            waypoint.persistentId = "Waypoint " + id + "::sector_alpha_0_0::1";
            waypoint.transform.position = position;
            // Waypoint A sits at the carrier's own starting position, and B lies 100 units away
            // along each horizontal axis.
            carrier.AI.startingWaypoints.Add(waypoint);
        }

        hullIntegrity = ScriptableObject.CreateInstance<Technology>();
        // The asset name and the techId share one string.
        hullIntegrity.name = hullIntegrity.techId = "HULL_INTEGRITY";
        hullIntegrity.techName = "Hull Integrity";
        Add<TechnologyManager>(Root("TechnologyManager"), t => t.technologies.Add(hullIntegrity));

        BuildTeams();

        var pm = Root("PrefabManager", typeof(PrefabManager), typeof(PrefabFactory));
        prefabFactory = pm.GetComponent<PrefabFactory>();
        // Copies managerPrefabs as it stands now. Every step above that adds prefabs has already
        // run, and the steps below add none.
        prefabFactory.prefabs.AddRange(managerPrefabs);

        var map = Root("MapManager", typeof(MapManager));
        map.GetComponent<MapManager>().mapContainer = Child(map.transform, "Map Elements").transform;
        // playerShipIcon was built in BuildMapPrefabs, the first step.
        map.GetComponent<MapManager>().playerShipIcon = playerShipIcon;

        BuildSound();
        // BuildUI needs the Player, and BuildStation needs the UIManager and looks up the
        // Shipbuilder root by name, so these steps run in this order.
        var player = BuildPlayer();
        var ui = BuildUI(player);
        BuildShipbuilder();
        BuildStation(ui);

        Root("VisibilityManager", typeof(VisibilityManager));
        Root("GameTaskManager", typeof(GameTaskManager));
        // The backdrop comes from the camera rig that BuildPlayer made.
        Add<EnvironmentManager>(Root("EnvironmentManager"), e => e.backdrop = player.cameraController.gameBackdrop);
        Add<SectorStart>(Root("SectorStart"), s => s.playerShipPrefab = playerShipPrefab);
        Root("InputController", typeof(InputController));
        var dev = Root("DevUtil", typeof(RectTransform));
        // DevUtil's root is a RectTransform so that its FPS label can be laid out as UI.
        Add<DevUtil>(dev, d => d.fpsDisplay = Label(dev.transform, "FPS"));
    }

    void BuildTeams()
    {
        var tm = Root("TeamManager", typeof(TeamManager)).GetComponent<TeamManager>();
        tm.friendlyColor = new Color(0, 1, 0);
        tm.enemyColor = new Color(1, 0, 0);
        // Each pair becomes one BaseStat in the team defaults, for example armor 5 and plasma
        // range 60.
        foreach (var (stat, value) in new[]
        {
            (Stat.ARMOR, 5), (Stat.ENERGY_RESERVES, 100), (Stat.ENERGY_PRODUCTION_100, 500),
            (Stat.PLASMA_DAMAGE, 10), (Stat.PLASMA_RANGE, 60), (Stat.MISSILES_RANGE, 150),
            (Stat.MISSILES_DAMAGE, 20), (Stat.MISSILES_MAX, 4), (Stat.REPAIR_RATE_100, 100),
            (Stat.DROP_PICKUP_RANGE, 15),
        })
            tm.defaultStats.Add(new BaseStat { stat = stat, value = value });
        // This is the only starting disposition: -100 between PLAYER and LEGION.
        tm.startingDispositions.Add(new TeamDisposition { team1 = TeamId.PLAYER, team2 = TeamId.LEGION, disposition = -100 });
        tm.defaultTeamPrefab = Prefab("Team", typeof(Team)).GetComponent<Team>();
        // One Team child is made per listed id under the manager, and the Team prefab above is
        // kept separately as the default.
        foreach (var id in new[] { TeamId.PLAYER, TeamId.LEGION })
            Add<Team>(Child(tm.transform, id.ToString()), t => t.teamId = id);
    }

    void BuildSound()
    {
        var sm = Root("SoundManager", typeof(SoundManager)).GetComponent<SoundManager>();
        // Each GameSound value gets one entry with a single one-second clip named after it, so a
        // new enum value gets a sound without any change here.
        foreach (SoundManager.GameSound sound in Enum.GetValues(typeof(SoundManager.GameSound)))
            sm.gameSounds.Add(new SoundEntry { gameSound = sound, sounds = new List<AudioClip> { Clip(sound.ToString()) } });
        sm.audioPrefab = Prefab("Audio", typeof(AudioSource)).GetComponent<AudioSource>();
        sm.microphone = Child(sm.transform, "Listener", typeof(AudioListener)).GetComponent<AudioListener>();
        // The listener is a child of the SoundManager, which also gets a mic elevation of 20 and a
        // cap of 8 audio sources.
        sm.micElevation = 20;
        sm.maxAudioSources = 8;
    }

    Player BuildPlayer()
    {
        var player = Root("Player", typeof(Player)).GetComponent<Player>();
        // The game view zooms between 20 and 150 and the map view between 200 and 2000, with the
        // map starting at 1000.
        var cc = Add<CameraController>(Child(player.transform, "Camera Rig"), c =>
        {
            c.zoomRate = 0.5f;
            c.minGameElevation = 20;
            c.maxGameElevation = 150;
            c.minMapElevation = 200;
            c.maxMapElevation = 2000;
            c.startMapHeight = 1000;
        });
        var cam = Child(cc.transform, "Game Camera", typeof(Camera));
        cam.tag = "MainCamera";
        // The game camera starts at 150, the top of the game zoom range, looking straight down.
        cam.transform.position = new Vector3(0, 150, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        cc.gameCamera = cam.GetComponent<Camera>();
        var mapCam = Child(cc.transform, "Map Camera", typeof(Camera));
        mapCam.transform.rotation = Quaternion.Euler(90, 0, 0);
        cc.mapCamera = mapCam.GetComponent<Camera>();
        // The map canvas and the Edgedar are both sized to the screen's width and height.
        var mapCanvas = Child(cc.transform, "Map Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
        ((RectTransform)mapCanvas.transform).sizeDelta = new Vector2(Camera.ScreenWidth, Camera.ScreenHeight);
        cc.mapCanvas = mapCanvas.GetComponent<CanvasGroup>();
        var backdrop = Child(cc.transform, "Backdrop", typeof(MeshRenderer), typeof(Backdrop));
        backdrop.GetComponent<MeshRenderer>().sharedMaterial = Art(Color.black);
        // The backdrop sits 50 units below the plane y = 0 where bodies are held by Body's
        // constraints.
        backdrop.transform.position = new Vector3(0, -50, 0);
        cc.gameBackdrop = backdrop.GetComponent<Backdrop>();
        player.cameraController = cc;
        return player;
    }

    UIManager BuildUI(Player player)
    {
        // The UIManager root is itself a canvas and carries an AudioSource.
        var ui = Root("UIManager", typeof(RectTransform), typeof(Canvas), typeof(UIManager), typeof(AudioSource)).GetComponent<UIManager>();
        ui.showTutorial = true;
        ui.uiSounds = new Dictionary<UISound, AudioClip>();
        // The hover sound has no clip of its own: it plays the MISSING one.
        foreach (UISound sound in Enum.GetValues(typeof(UISound)))
            if (sound != UISound.BUTTON_HOVER) ui.uiSounds[sound] = Clip("UI " + sound);
        ui.tutorialScreen = Child(ui.transform, "Tutorial", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        // The tutorial text is a Teletype label with a green caret.
        Add<Teletype>(Label(ui.tutorialScreen.transform, "Tutorial Text").gameObject, t => t.caretColor = new Color(0, 1, 0));
        var edgedar = Child(ui.transform, "Edgedar", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(CanvasFader), typeof(Edgedar));
        ((RectTransform)edgedar.transform).sizeDelta = new Vector2(Camera.ScreenWidth, Camera.ScreenHeight);
        ui.edgedar = edgedar.GetComponent<Edgedar>();
        var reticule = Child(edgedar.transform, "Lock Reticule", typeof(RectTransform), typeof(Image), typeof(LockReticule));
        // The reticule starts fully transparent, with alpha 0.
        reticule.GetComponent<Image>().color = new Color(1, 1, 1, 0);

        var hud = Child(ui.transform, "HUD", typeof(RectTransform));
        // ShipStats and ResourceHud share the HUD object, and each bar's fill is an Image child of
        // the bar.
        Add<ShipStats>(hud, s =>
        {
            s.energyBar = Add<StatusBar>(Child(hud.transform, "Energy Bar", typeof(RectTransform)), b => b.fill = Add<Image>(Child(b.transform, "Fill", typeof(RectTransform))));
            s.hullBar = Add<StatusBar>(Child(hud.transform, "Hull Bar", typeof(RectTransform)), b => b.fill = Add<Image>(Child(b.transform, "Fill", typeof(RectTransform))));
        });
        Add<ResourceHud>(hud, r =>
        {
            r.crewText = TmpLabel(hud.transform, "Crew");
            r.missileIcon = Add<Image>(Child(hud.transform, "Missile Icon", typeof(RectTransform)));
            r.missileText = TmpLabel(hud.transform, "Missiles");
        });
        return ui;
    }

    void BuildShipbuilder()
    {
        var sb = Root("Shipbuilder", typeof(Shipbuilder), typeof(PrefabFactory));
        // The Shipbuilder is placed at z = -500 and has its own light and grid.
        sb.transform.position = new Vector3(0, 0, -500);
        moduleFactory = sb.GetComponent<PrefabFactory>();
        // The module factory receives the same module prefabs that BuildModulePrefabs stored by
        // kind.
        foreach (var m in modules.Values) moduleFactory.prefabs.Add(m);
        var cell = Prefab("Grid Cell", typeof(ShipGridCell), typeof(SphereCollider));
        // Grid cells go on GridLayer, which is the only layer the shipyard's camera texture is
        // masked to in BuildStation.
        cell.layer = GridLayer;
        cell.GetComponent<SphereCollider>().radius = 0.58f;
        foreach (var part in new[] { "Outline", "Glow" })
            Child(cell.transform, part, typeof(RectTransform), typeof(Image), typeof(UnityEngine.UI.Extensions.LerpTint));
        // GetChild(0) and GetChild(1) rely on Outline and Glow being created first and in that
        // order. Debug is created after them, so it does not shift them.
        cell.GetComponent<ShipGridCell>().outline = cell.transform.GetChild(0).GetComponent<UnityEngine.UI.Extensions.LerpTint>();
        cell.GetComponent<ShipGridCell>().glow = cell.transform.GetChild(1).GetComponent<UnityEngine.UI.Extensions.LerpTint>();
        var debug = Child(cell.transform, "Debug", typeof(RectTransform), typeof(Canvas));
        Label(debug.transform, "Coordinates");
        var grid = Add<ShipGrid>(Child(sb.transform, "Ship Grid"), g =>
        {
            g.cellPrefab = cell.GetComponent<ShipGridCell>();
            // Columns use the same 0.866 spacing as the demo grid and BuildShip's module
            // placement, and rows are 1 apart.
            g.horizontalSpacing = 0.866f;
            g.verticalSpacing = 1f;
        });
        var builder = sb.GetComponent<Shipbuilder>();
        builder.shipGrid = grid;
        builder.shipLight = Child(sb.transform, "Ship Light", typeof(Light)).GetComponent<Light>();
    }

    // An animator whose SHOW and HIDE clips end in the given events, in real time (the station pauses the game).
    static Animator Animated(GameObject go, string shown, string hidden)
    {
        return Add<Animator>(go, a =>
        {
            a.updateMode = AnimatorUpdateMode.UnscaledTime;
            foreach (var (trigger, message) in new[] { ("SHOW", shown), ("HIDE", hidden) })
            {
                // Each clip lasts 0.3 seconds and carries one event naming the message; for
                // example, a screen's SHOW clip calls OpenComplete.
                var clip = new AnimationClip { name = trigger, length = 0.3f };
                clip.events.Add(new AnimationEvent { functionName = message });
                a.clips.Add(clip);
            }
        });
    }

    T Screen<T>(Transform parent, string area) where T : StationScreen
    {
        var screen = Child(parent, area, typeof(RectTransform), typeof(T)).GetComponent<T>();
        // Screens start inactive. The nav button is a sibling under the same parent, so it is not
        // hidden along with its screen.
        screen.gameObject.SetActive(false);
        // areaName repeats the child's name, for example Research.
        screen.areaName = area;
        Animated(screen.gameObject, "OpenComplete", "CloseComplete");
        screen.navButton = Child(parent, area + " Button", typeof(RectTransform), typeof(Image), typeof(Button), typeof(UIButton)).GetComponent<Button>();
        return screen;
    }

    void BuildStation(UIManager ui)
    {
        var station = Child(ui.transform, "Station", typeof(RectTransform), typeof(StationUI)).GetComponent<StationUI>();
        Animated(station.gameObject, "OnOpenComplete", "OnCloseComplete");
        station.areaTitle = TmpLabel(station.transform, "Area Title");
        station.panel = (RectTransform)Child(station.transform, "Panel", typeof(RectTransform)).transform;
        // The panel that holds all three screens starts inactive.
        station.panel.gameObject.SetActive(false);
        station.command = Screen<CommandScreen>(station.panel, "Command");
        station.research = Screen<ResearchScreen>(station.panel, "Research");
        station.shipyard = Screen<ShipyardScreen>(station.panel, "Shipyard");
        // Command is the area shown by default.
        station.defaultArea = station.command;
        ui.stationScreen = station;

        var shipyard = station.shipyard;
        // The Shipbuilder is found among the roots by name, so BuildShipbuilder must run first, or
        // Find returns null.
        var builder = roots.Find(r => r.name == "Shipbuilder").GetComponent<Shipbuilder>();
        // The shipyard camera renders from 16 units above the Shipbuilder into a 400 by 400
        // texture with a 24-bit depth buffer. An orthographic size of 8 shows 16 units from top to
        // bottom.
        var texture = new RenderTexture(400, 400, 24);
        var cam = Child(builder.transform, "Shipyard Camera", typeof(Camera));
        cam.transform.localPosition = new Vector3(0, 16, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        cam.GetComponent<Camera>().targetTexture = texture;
        cam.GetComponent<Camera>().orthographic = true;
        cam.GetComponent<Camera>().orthographicSize = 8;
        var view = Child(shipyard.transform, "Camera Texture", typeof(RectTransform), typeof(RawImage), typeof(CameraTexture));
        view.transform.position = new Vector3(640, 360, 0);
        ((RectTransform)view.transform).sizeDelta = new Vector2(400, 400);
        view.GetComponent<RawImage>().texture = texture;
        shipyard.cameraTexture = view.GetComponent<CameraTexture>();
        // Only GridLayer is included: 1 << 13 = 8192.
        shipyard.cameraTexture.layerMask = 1 << GridLayer;
        shipyard.shipGrid = builder.shipGrid;
        shipyard.normalOutline = new Color(0.3f, 0.3f, 0.3f);
        shipyard.hoverOutline = Color.white;
        shipyard.hoverGlow = new Color(0, 0.5f, 1);
        // A prefab for one entry in the module list, with a name, a cost and two icons.
        var entry = Prefab("Module Selection", typeof(RectTransform), typeof(ModuleSelection)).GetComponent<ModuleSelection>();
        entry.moduleName = TmpLabel(entry.transform, "Name");
        entry.cost = TmpLabel(entry.transform, "Cost");
        entry.icon = Add<Image>(Child(entry.transform, "Icon", typeof(RectTransform)));
        entry.resourceIcon = Add<Image>(Child(entry.transform, "Resource Icon", typeof(RectTransform)));
        shipyard.moduleSelectionPrefab = entry;
        shipyard.moduleListContainer = (RectTransform)Child(shipyard.transform, "Module List", typeof(RectTransform)).transform;
    }

    // ---- the world's bodies and the map

    MapIcon shipIcon, playerShipIcon, planetIcon, starIcon, nexusIcon;
    EdgedarIcon edgedarIcon;

    T Icon<T>(string name) where T : MapIcon
    {
        // Each icon is a prefab with a white Visual child and a map scaling of 0.2.
        var go = Prefab(name, typeof(T));
        var icon = go.GetComponent<T>();
        icon.visual = Add<MeshRenderer>(Child(go.transform, "Visual"), r => r.sharedMaterial = Art(Color.white));
        icon.mapScaling = 0.2f;
        return icon;
    }

    void BuildMapPrefabs()
    {
        shipIcon = Icon<ShipIcon>("Ship Icon");
        playerShipIcon = Icon<PlayerShipIcon>("Player Ship Icon");
        planetIcon = Icon<PlanetIcon>("Planet Icon");
        starIcon = Icon<StarIcon>("Star Icon");
        // nexusIcon is stored as a MapIcon, so setting the nexus values needs a cast.
        nexusIcon = Icon<NexusIcon>("Nexus Icon");
        ((NexusIcon)nexusIcon).scale = 30;
        ((NexusIcon)nexusIcon).lineRenderer = Add<LineRenderer>(Child(nexusIcon.transform, "Line"));
        // A 32 by 32 UI icon with direction, icon and lock images as children.
        var icon = Prefab("Edgedar Icon", typeof(RectTransform), typeof(CanvasGroup), typeof(EdgedarIconShip)).GetComponent<EdgedarIconShip>();
        ((RectTransform)icon.transform).sizeDelta = new Vector2(32, 32);
        icon.directional = Add<Image>(Child(icon.transform, "Direction", typeof(RectTransform)));
        icon.icon = Add<Image>(Child(icon.transform, "Icon", typeof(RectTransform)));
        icon.lockReticule = Add<Image>(Child(icon.transform, "Lock", typeof(RectTransform)));
        edgedarIcon = icon;
    }

    // A body of the world: one in the starting sector and its prefab, named alike, for loads.
    T WorldBody<T>(string name, Vector3 position, float size, Action<T> init) where T : PersistentObject
    {
        T made = null;
        // Builds the prefab first and then the placed copy, running init on each. init can tell
        // them apart by whether the parent is the prefab holder, as the orbits below do.
        foreach (var parent in new[] { prefabs, startSector.transform })
        {
            var go = Child(parent, name, typeof(T));
            // Both copies are obstacles on ObstacleLayer.
            go.layer = ObstacleLayer;
            var body = go.GetComponent<T>();
            body.prefabName = name;
            var visual = Add<MeshRenderer>(Child(go.transform, "Visual"), r => r.sharedMaterial = Art(Color.white)).transform;
            // The visual is scaled to size and the collider radius is half of it, so the Star, at
            // size 100, gets a 100-unit visual and a radius of 50.
            visual.localScale = new Vector3(size, size, size);
            Add<SphereCollider>(go, c => c.radius = size / 2);
            if (body is Planet planet) planet.visual = visual;
            init(body);
            // Only the prefab joins managerPrefabs, and only the placed copy is positioned and
            // returned.
            if (parent == prefabs) managerPrefabs.Add(go);
            else { go.transform.position = position; made = body; }
        }
        return made;
    }

    public Star star;
    public WarpNexus nexus;

    void BuildBodies()
    {
        // The star's light of intensity 2 feeds the flare, and the star turns once every 60
        // seconds.
        star = WorldBody<Star>("Star", new Vector3(800, 0, 800), 100, s =>
        {
            s.mapTint = new Color(1, 0.9f, 0.5f);
            s.mapIcon = starIcon;
            Add<FlareLight>(s.gameObject, f => f.sourceLight = Add<Light>(s.gameObject, l => l.intensity = 2));
            Add<ProFlare>(s.gameObject);
            Add<Rotate>(s.gameObject, r => r.period = 60);
        });
        WorldBody<TerrestrialPlanet>("Terrestrial Planet", new Vector3(1100, 0, 800), 40, p =>
        {
            Planet(p, new Color(0.3f, 0.6f, 1), 120);
            // In the prefab, orbitted is null; in the placed planet it is the placed star, 300
            // units out with a 120-second period.
            Add<Orbit>(p.gameObject, o => { o.orbitted = p.transform.parent == prefabs ? null : star; o.distance = 300; o.period = 120; });
            p.atmosphereRenderer = Add<MeshRenderer>(Child(p.transform, "Atmosphere"), r => r.sharedMaterial = Art(Color.white));
        });
        // giant is the placed copy, and it serves as the ice moon's orbit centre below.
        var giant = WorldBody<GasGiantPlanet>("Gas Giant", new Vector3(-900, 0, -900), 150, p => Planet(p, new Color(0.8f, 0.6f, 0.4f), 300));
        // The ice moon has a rigidbody, so its orbit is flown with forces rather than placed.
        WorldBody<IcePlanet>("Ice Planet", new Vector3(-500, 0, -900), 30, p =>
        {
            Planet(p, Color.white, 200);
            // Body's constraints are replaced so that every rotation is frozen as well as the Y
            // position, on a mass of 100.
            Body(p.gameObject, 100f).constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
            Add<Orbit>(p.gameObject, o => { o.orbitted = p.transform.parent == prefabs ? null : giant; o.distance = 400; o.period = 200; });
        });
        BuildAsteroidField();
        WorldBody<PersistentLocation>("Station", new Vector3(200, 0, -300), 20, s =>
        {
            // The rigidbody is set directly rather than through Body: mass 1000, every position
            // frozen, and only Y rotation free.
            Add<Rigidbody>(s.gameObject, r => { r.mass = 1000; r.useGravity = false; r.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ; });
            Add<Station>(s.gameObject, st => st.rotationForce = 0.2f);
        });
        // The flash and the transition prefab are made before the nexus so that both of its copies
        // point at the same transition.
        var flash = Effect("Warp Flash", 30);
        var transition = Prefab("Warp Transition", typeof(WarpTransition)).GetComponent<WarpTransition>();
        transition.warpFlashPrefab = flash;
        transition.shipScale = new Vector3(0.1f, 0.1f, 0.1f);
        nexus = WorldBody<WarpNexus>("Warp Nexus", new Vector3(0, 0, -120), 4, n =>
        {
            n.destination = new SuperCoordinates("alpha", 1, 0, 0, -120);
            n.transitionPrefab = transition;
            n.mapIcon = nexusIcon;
            // The collider is a trigger, so it does not physically block bodies.
            n.GetComponent<SphereCollider>().isTrigger = true;
            // GetChild(0) is the Visual child that WorldBody created first, so only the visual
            // spins, once every 10 seconds.
            Add<Rotate>(n.gameObject, r => { r.rotated = n.transform.GetChild(0); r.period = 10; });
        });
    }

    void BuildAsteroidField()
    {
        // The rock is listed with ParallaxRandomizer and Rotate, and the Add calls below configure
        // those same components.
        var rock = Prefab("Asteroid", typeof(MeshRenderer), typeof(ParallaxRandomizer), typeof(Rotate));
        rock.GetComponent<MeshRenderer>().sharedMaterial = Art(Color.white);
        Body(rock, 10f);
        Add<ParallaxRandomizer>(rock, r => { r.minSize = 1; r.maxSize = 4; });
        Add<Rotate>(rock, r => { r.period = 30; r.randomAxis = true; r.startRandom = true; });
        WorldBody<ParallaxVolume>("Asteroid Field", new Vector3(-300, 0, -200), 1, v =>
        {
            v.maxRange = 400;
            // A region of props, not a body to run into.
            UnityEngine.Object.DestroyImmediate(v.GetComponent<Collider>());
            // Three depth bands hold more elements the farther they lie: near (-5 to -20) holds
            // 20, medium (-30 to -60) holds 30, and far (-80 to -150) holds 40. Each band is 300
            // by 300 and picks only the rock.
            foreach (var (region, near, far, count) in new[] { ("near", -5f, -20f, 20), ("medium", -30f, -60f, 30), ("far", -80f, -150f, 40) })
            {
                var r = new ParallaxRegion { near = near, far = far, maxElements = count, width = 300, height = 300 };
                r.container = Child(v.transform, region).transform;
                r.selections = new List<PrefabSelection> { new PrefabSelection { prefab = rock, weight = 1 } };
                // The band name chooses the field to fill, and anything that is neither near nor
                // medium goes to far.
                if (region == "near") v.near = r; else if (region == "medium") v.medium = r; else v.far = r;
            }
        });
        var dust = Prefab("Dust", typeof(TrailRenderer), typeof(SpaceDust), typeof(ParallaxRandomizer));
        // Space dust is a scene root, not a world body, so it has no prefab copy and no collider.
        Add<ParallaxEnvironment>(Root("Space Dust"), e => { e.prefab = dust; e.maxElements = 30; e.width = 200; e.height = 200; e.near = -1; e.far = -10; e.density = 0.8f; });
    }

    void Planet(Planet planet, Color tint, float rotationPeriod)
    {
        // Every planet spins about the world up axis with the given period and shows on the map
        // with planetIcon and its tint.
        planet.mapTint = tint;
        planet.axis = Vector3.up;
        planet.rotationPeriod = rotationPeriod;
        planet.mapIcon = planetIcon;
    }

    // ---- modules and ships

    GameObject Module<T>(Transform parent, string name, float health, Color color) where T : ShipModule
    {
        // Each module is its own object on ShipLayer with health, a collider and a mesh, and a
        // mass of 0.5.
        var go = Child(parent, name, typeof(T), typeof(Health), typeof(SphereCollider), typeof(MeshRenderer));
        go.layer = ShipLayer;
        go.GetComponent<T>().moduleName = name;
        go.GetComponent<T>().mass = 0.5f;
        // Modules start at full health, since maxHealth and current get the same value.
        go.GetComponent<Health>().maxHealth = go.GetComponent<Health>().current = health;
        go.GetComponent<MeshRenderer>().sharedMaterial = Art(color);
        // A module's Health answers to its ship's Owner, found above it, not one of its own.
        UnityEngine.Object.DestroyImmediate(go.GetComponent<Owner>());
        // HullBurn is added after the Owner is removed.
        go.AddComponent<HullBurn>();
        return go;
    }

    static void Stats(GameObject module, params (Stat, int)[] values)
    {
        // Each pair is read from the module's StatModule component; BuildModule calls this only
        // for the Reactor.
        foreach (var (stat, value) in values)
            module.GetComponent<StatModule>().statValues.Add(new ModuleStat { stat = stat, value = value });
    }

    // Builds one module of a kind under the parent, as its prefab in the Shipbuilder factory is.
    public GameObject BuildModule(Transform parent, string kind)
    {
        // Reads the projectile, missile, fighter and drop prefab fields, so those must be built
        // before any module is.
        GameObject go;
        // Kinds not listed fall to the default case and become a CargoModule named after the kind,
        // which is how Cargo gets built.
        switch (kind)
        {
            case "Bridge": go = Module<CommandModule>(parent, kind, 150, Color.white); break;
            case "Reactor":
                go = Module<ReactorModule>(parent, kind, 80, Color.white);
                Stats(go, (Stat.ENERGY_RESERVES, 50), (Stat.ENERGY_PRODUCTION_100, 300));
                break;
            case "Engine":
                go = Module<EngineModule>(parent, kind, 80, Color.white);
                go.GetComponent<EngineModule>().thrustParticles = Particles(go.transform, "Thrust", 0, 20, true);
                break;
            case "Armor":
                go = Module<ArmorModule>(parent, kind, 200, Color.white);
                go.GetComponent<ArmorModule>().armorRating = 20;
                break;
            case "Turret":
                go = Module<TurretModule>(parent, kind, 80, Color.white);
                var turret = go.GetComponent<TurretModule>();
                turret.projectilePrefab = projectilePrefab;
                turret.projectileSpeed = 100;
                // The turret fires 4 times at speed 100 and has three clip variants for its fire
                // sound.
                turret.fireRate = 4;
                turret.fireSound = Add<GameSound>(Child(go.transform, "Fire Sound", typeof(AudioSource)), g =>
                    g.variants.AddRange(new[] { Clip("Turret Fire A"), Clip("Turret Fire B"), Clip("Turret Fire C") }));
                break;
            case "Missile Bay":
                go = Module<MissileModule>(parent, kind, 80, Color.white);
                go.GetComponent<MissileModule>().missilePrefab = missilePrefab;
                break;
            case "Fighter Bay":
                go = Module<FighterModule>(parent, kind, 100, Color.white);
                go.GetComponent<FighterModule>().fighterPrefab = fighterPrefab;
                // Four formation slots in two pairs mirrored on X, the second pair farther out and
                // farther back.
                go.GetComponent<FighterModule>().formationPositions.AddRange(new[]
                    { new Vector3(-2, 0, -2), new Vector3(2, 0, -2), new Vector3(-4, 0, -4), new Vector3(4, 0, -4) });
                break;
            default: go = Module<CargoModule>(parent, kind, 80, Color.white); break;
        }
        // Armor, Reactor and Cargo get a Dropper with three equally weighted entries, the third of
        // which names no drop.
        if (kind == "Armor" || kind == "Reactor" || kind == "Cargo")
            Add<Dropper>(go, d =>
            {
                d.drops.Add(new DropEntry { drop = powerUpDrop, frequency = 1 });
                d.drops.Add(new DropEntry { drop = resourceDrop, frequency = 1 });
                d.drops.Add(new DropEntry { frequency = 1 });
            });
        return go;
    }

    void BuildModulePrefabs()
    {
        // Projectiles, drops and drones come first because BuildModule reads their fields, and
        // BuildDronePrefabs also needs the moduleExplosion that BuildProjectilePrefab makes.
        BuildProjectilePrefab();
        BuildDropPrefabs();
        BuildDronePrefabs();
        foreach (var kind in new[] { "Bridge", "Reactor", "Engine", "Armor", "Turret", "Missile Bay", "Fighter Bay", "Cargo" })
            modules[kind] = BuildModule(prefabs, kind);
    }

    public Projectile projectilePrefab;

    void BuildProjectilePrefab()
    {
        var go = Prefab("Plasma Bolt", typeof(BoxCollider), typeof(MeshRenderer), typeof(SimpleProjectile), typeof(PooledObject), typeof(Owner));
        // The constraints are cleared after Body so that the bolt can move and turn on any axis.
        Body(go, 0.1f).constraints = RigidbodyConstraints.None;
        go.GetComponent<BoxCollider>().isTrigger = true;
        // A long bolt: at 100 units a second it moves 2 units a fixed step and must not pass through a module.
        go.GetComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 2.5f);
        go.GetComponent<MeshRenderer>().sharedMaterial = Art(Color.white);
        go.GetComponent<SimpleProjectile>().visual = go.GetComponent<MeshRenderer>();
        // Up to 60 bolts are pooled.
        go.GetComponent<PooledObject>().maxPoolSize = 60;
        go.GetComponent<SimpleProjectile>().impactEffect = Effect("Plasma Impact", 8);
        // moduleExplosion is made here, before BuildDronePrefabs and BuildEffectPrefabs read it.
        moduleExplosion = Effect("Module Explosion", 20);
        projectilePrefab = go.GetComponent<Projectile>();
        managerPrefabs.Add(go);
    }

    // A pooled burst of particles that removes itself once they are gone.
    GameObject Effect(string name, int particles)
    {
        // The effect is a single burst of the given count with rate 0 and no loop, on a Sparks
        // child, and the root gets a light rigidbody.
        var go = Prefab(name, typeof(ParticleAutodestruct), typeof(PooledObject));
        Body(go, 0.1f);
        Particles(go.transform, "Sparks", particles, 0, false);
        managerPrefabs.Add(go);
        return go;
    }

    public GameObject missilePrefab, fighterPrefab;

    public static T Pattern<T>(Action<T> init = null) where T : DronePattern
    {
        var p = ScriptableObject.CreateInstance<T>();
        // The pattern is named after its type, for example StraightPattern.
        p.name = typeof(T).Name;
        init?.Invoke(p);
        return p;
    }

    // A pooled drone: it flies its patterns in turn, has health and an owner, and is hit by a collider.
    GameObject Drone(string name, int layer, float speed, float turnRate, float health, params DronePattern[] patterns)
    {
        var go = Prefab(name, typeof(Drone), typeof(Health), typeof(SphereCollider), typeof(MeshRenderer), typeof(PooledObject));
        go.layer = layer;
        Body(go, 0.2f).constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        go.GetComponent<MeshRenderer>().sharedMaterial = Art(Color.white);
        go.GetComponent<Health>().maxHealth = go.GetComponent<Health>().current = health;
        // Up to 16 of each drone kind are pooled.
        go.GetComponent<PooledObject>().maxPoolSize = 16;
        var drone = go.GetComponent<Drone>();
        drone.speed = speed;
        drone.turnRate = turnRate;
        // Patterns are kept in the order given.
        drone.patterns.AddRange(patterns);
        managerPrefabs.Add(go);
        return go;
    }

    void BuildDronePrefabs()
    {
        var blast = Effect("Missile Blast", 30);
        // The blast damages ships only (mask 1 << 8 = 256) within radius 8 after 0.05 seconds, and
        // its light fades linearly from 1 to 0 over half a second.
        Add<AOEBurst>(blast, b => { b.blastRadius = 8; b.damageDelay = 0.05f; b.damageLayers = 1 << ShipLayer; });
        Add<Light>(blast, l => l.intensity = 3);
        Add<LightFader>(blast, f => { f.duration = 0.5f; f.curve = AnimationCurve.Linear(0, 1, 1, 0); });
        // Missiles fly straight for 0.3 seconds and then directly, with speed 40, turn rate 3 and
        // 1 health, on MissileLayer.
        missilePrefab = Drone("Missile", MissileLayer, 40, 3, 1,
            Pattern<StraightPattern>(p => p.duration = 0.3f), Pattern<DirectPattern>());
        missilePrefab.GetComponent<SphereCollider>().isTrigger = true;
        // A missile detonates within 2 units, using the blast prefab.
        Add<Missile>(missilePrefab, m => { m.autoTarget = true; m.detonateRange = 2; m.detonatePrefab = blast; });

        // Fighters carry seven patterns, in order from formation to orbiting a point.
        fighterPrefab = Drone("Fighter", DroneLayer, 20, 2.5f, 20,
            Pattern<FormationPattern>(), Pattern<MoveToDistance>(p => p.distance = 30), Pattern<DirectPattern>(),
            Pattern<TangentPattern>(p => { p.distance = 15; p.orbits = 1; }), Pattern<WeavePattern>(p => { p.amplitude = 0.3f; p.period = 2; }),
            Pattern<SpinPattern>(), Pattern<OrbitPoint>(p => { p.orbitDistance = 20; p.period = 4; }));
        // The Hull child is created here and rolls with a factor of 0.2.
        Add<FighterRoll>(fighterPrefab, r => { r.visual = Child(fighterPrefab.transform, "Hull").transform; r.rollFactor = 0.2f; });
        Add<Fighter>(fighterPrefab, f =>
        {
            f.projectilePrefab = projectilePrefab;
            f.attackDamage = 4;
            f.attackRange = 20;
            f.projectileSpeed = 60;
            // Fighters fire the shared plasma bolt at ships only, for 4 damage out to 20 units,
            // and use moduleExplosion when they die.
            f.targetLayers = 1 << ShipLayer;
            f.deathEffect = moduleExplosion;
        });
    }

    public PowerUpDrop powerUpDrop;
    public ResourceDrop resourceDrop;

    void BuildDropPrefabs()
    {
        var power = Prefab("Overcharge", typeof(ShipPowerUp));
        // The Overcharge adds 10 plasma damage with a duration of 10. Add configures the component
        // that Prefab already put on the object.
        Add<ShipPowerUp>(power, p => { p.stat = Stat.PLASMA_DAMAGE; p.amount = 10; p.duration = 10; });
        powerUpDrop = Add<PowerUpDrop>(Prefab("Power Up Drop", typeof(SphereCollider), typeof(MeshRenderer)), d => d.powerUpPrefab = power.GetComponent<ShipPowerUp>());
        resourceDrop = Add<ResourceDrop>(Prefab("Resource Drop", typeof(SphereCollider), typeof(MeshRenderer)));
        // Both drops go on DropLayer with a rigidbody of mass 0.5 and drag 1.
        foreach (var drop in new Drop[] { powerUpDrop, resourceDrop })
        {
            drop.gameObject.layer = DropLayer;
            drop.GetComponent<MeshRenderer>().sharedMaterial = Art(Color.white);
            Body(drop.gameObject, 0.5f, 1f);
        }
    }

    GameObject moduleExplosion;

    void BuildEffectPrefabs()
    {
        // moduleExplosion was set in BuildProjectilePrefab, which runs earlier as part of
        // BuildModulePrefabs.
        var explosion = moduleExplosion;
        Effect("Hull Collision", 6);

        var burn = Prefab("Hull Burn", typeof(BurnEffect));
        // Damage effects are chosen by minHealth: smoke at 0.75 and fire at 0.4.
        burn.GetComponent<BurnEffect>().damageEffects.Add(new DamageEffect { minHealth = 0.75f, particleSystem = Particles(burn.transform, "Smoke", 0, 5, true) });
        burn.GetComponent<BurnEffect>().damageEffects.Add(new DamageEffect { minHealth = 0.4f, particleSystem = Particles(burn.transform, "Fire", 0, 10, true) });
        managerPrefabs.Add(burn);

        var beam = Prefab("Tractor Beam", typeof(TractorBeam));
        for (int i = 0; i < 2; i++) beam.GetComponent<TractorBeam>().lines.Add(Add<LineRenderer>(Child(beam.transform, "Line " + i)));
        managerPrefabs.Add(beam);

        var shatter = Prefab("Module Shatter", typeof(ModuleShatter), typeof(PooledObject));
        Body(shatter);
        shatter.GetComponent<ModuleShatter>().deathPrefab = explosion;
        shatter.GetComponent<ModuleShatter>().breakDelay = 0.1f;
        managerPrefabs.Add(shatter);

        // Destruction points to the shatter prefab and a break effect, and the shatter in turn
        // points to the explosion after a 0.1-second delay.
        var destruction = Prefab("Module Destruction", typeof(ModuleDestruction));
        Body(destruction);
        destruction.GetComponent<ModuleDestruction>().shatterPrefab = shatter;
        destruction.GetComponent<ModuleDestruction>().breakPrefab = Effect("Module Break", 12);
        managerPrefabs.Add(destruction);
    }

    // An enemy ship in the starting sector, and its prefab for loads.
    Ship EnemyShip(string name, Vector3 position, (string, int, int)[] layout, Action<Ship> extra = null)
    {
        // Both copies share the layout, team LEGION, 6 crew and 2 missiles, and extra runs on
        // each.
        var prefab = BuildShip(prefabs, name, TeamId.LEGION, layout, 6, 2);
        extra?.Invoke(prefab);
        managerPrefabs.Add(prefab.gameObject);
        var ship = BuildShip(startSector.transform, name, TeamId.LEGION, layout, 6, 2);
        extra?.Invoke(ship);
        ship.transform.position = position;
        // The placed copy is turned 180 degrees about Y, so it faces the opposite way from the
        // prefab.
        ship.transform.rotation = Quaternion.Euler(0, 180, 0);
        return ship;
    }

    // A ship prefab (or scene ship) with its modules at the given hex coordinates.
    public Ship BuildShip(Transform parent, string name, TeamId team, (string kind, int col, int row)[] layout, int crew, int missiles)
    {
        // The stats come first: they are layered in their Start, before the ship's Start builds on them.
        var go = Child(parent, name, typeof(Owner), typeof(EntityStats), typeof(Ship), typeof(ShipResources), typeof(ShipAI));
        go.layer = ShipLayer;
        // The ship has mass 1 and drag 0.5, and Body keeps its motion on the plane.
        Body(go, 1f, 0.5f);
        var ship = go.GetComponent<Ship>();
        ship.prefabName = name;
        ship.moduleContainer = Child(go.transform, "Modules").transform;
        go.GetComponent<Owner>().teamId = team;
        // Crew and missiles become the ship's starting resources.
        go.GetComponent<ShipResources>().startingResources.Add(new ResourceValue(Resource.CREW, crew));
        go.GetComponent<ShipResources>().startingResources.Add(new ResourceValue(Resource.MISSILES, missiles));
        // Every ship gets shipIcon and an edgedar target using edgedarIcon, both built in
        // BuildMapPrefabs.
        ship.mapIcon = shipIcon;
        Add<EdgedarTarget>(go, e => e.edgedarPrefab = edgedarIcon);
        foreach (var (kind, col, row) in layout)
        {
            var module = BuildModule(ship.moduleContainer, kind).GetComponent<ShipModule>();
            module.coordinates = new HexCoordinates(col, row);
            // Odd columns shift half a row: (1, 0) sits at x 0.866, z 0.5. (-1, -1) counts as odd
            // because -1 % 2 is -1, so it sits at z -0.5. (0, 2) sits at x 0, z 2.
            module.transform.localPosition = new Vector3(col * 0.866f, 0, row + (col % 2 != 0 ? 0.5f : 0));
        }
        return ship;
    }
}
