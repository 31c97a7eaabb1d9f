using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

using Object = UnityEngine.Object;

// Environment and effects, background tasks, the hex grid demo, played on the
// game scene and the demo scene the start program builds.
public class EnvironmentTests
{
    static Transform Named(Transform parent, string name) { return parent.Cast<Transform>().FirstOrDefault(t => t.name == name); }

    static Transform Body(GameScene scene, string name) { return Named(Named(scene.world.transform, "sector_alpha_0_0"), name); }

    // Where an orbit puts its body now: clockwise from +X, the angle growing 2π a period.
    static Vector3 OrbitPoint(Orbit o) { return o.orbitted.Position + new Vector3(Mathf.Cos(-o.angle), 0, Mathf.Sin(-o.angle)) * o.distance; }

    static float Density(ParallaxVolume v, Vector3 pos) => // protected virtual
        (float)typeof(ParallaxVolume).GetMethod("GetLocalDensity", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, new object[] { pos });

    // Each prop lies in its region's box around the camera, shown while the density at its spot is
    // above its index's share of the pool.
    static void AssertShownByDensity(ParallaxVolume field, Vector3 cam)
    {
        foreach (var r in new[] { field.near, field.medium, field.far })
            for (int i = 0; i < r.elements.Length; i++)
            {
                var p = r.elements[i].position;
                Assert.True(Mathf.Abs(p.x - cam.x) <= r.width / 2 + 0.01f && Mathf.Abs(p.z - cam.z) <= r.height / 2 + 0.01f, p + " from " + cam);
                Assert.Equal(Density(field, p) > (float)i / r.elements.Length, r.elements[i].gameObject.activeSelf);
            }
    }

    [Fact]
    public void Environment_BodiesOrbitAndTurn_StationSpins_PropsWrapAroundCamera_BackdropScrolls()
    {
        var ship = Sim.Started(out var scene);
        Sim.Truce();
        Transform star = Body(scene, "Star"), ice = Body(scene, "Ice Planet"), nexus = Body(scene, "Warp Nexus");
        var planet = Body(scene, "Terrestrial Planet").GetComponent<Planet>();
        var field = Body(scene, "Asteroid Field").GetComponent<ParallaxVolume>();
        var rocks = field.near.elements.Concat(field.medium.elements).Concat(field.far.elements).ToList();
        var live = rocks.Where(r => r.gameObject.activeSelf).ToList(); // started: axis, turn and size drawn
        float planetAngle = planet.GetComponent<Orbit>().angle, iceAngle = ice.GetComponent<Orbit>().angle;
        float starYaw = star.eulerAngles.y, visualYaw = nexus.GetChild(0).localEulerAngles.y, planetYaw = planet.visual.localEulerAngles.y;
        var rockTurn = live[0].rotation;
        Sim.Seconds(2);

        // Placed on its orbit without a rigidbody; flown toward it by forces with one.
        Assert.Equal(2 * Mathf.PI * 2 / 120, planet.GetComponent<Orbit>().angle - planetAngle, 3);
        Assert.True(Vector3.Distance(OrbitPoint(planet.GetComponent<Orbit>()), planet.transform.position) < 0.01f);
        Assert.Equal(2 * Mathf.PI * 2 / 200, ice.GetComponent<Orbit>().angle - iceAngle, 3);
        Assert.InRange(Vector3.Distance(OrbitPoint(ice.GetComponent<Orbit>()), ice.position), 0.01f, 20f);
        Assert.True(ice.GetComponent<Rigidbody>().velocity.magnitude > 1);

        // Rotate: the star itself, the nexus's visual (not the nexus), asteroid bodies on random axes.
        Assert.Equal(12f, Mathf.DeltaAngle(starYaw, star.eulerAngles.y), 0.3f);
        Assert.Equal(72f, Mathf.DeltaAngle(visualYaw, nexus.GetChild(0).localEulerAngles.y), 0.5f);
        Assert.Equal(0f, nexus.eulerAngles.y, 0.01f);
        Assert.True(Quaternion.Angle(rockTurn, live[0].rotation) > 1);
        Assert.Equal(live.Count, live.Select(r => r.GetComponent<Rotate>().axis).Distinct().Count());
        Assert.All(live, r => Assert.Equal(1f, r.GetComponent<Rotate>().axis.magnitude, 3));
        Assert.Equal(live.Count, live.Select(r => r.localScale.x).Distinct().Count());
        Assert.All(live, r => Assert.InRange(r.localScale.x, 1f, 4f));

        // The planet hands the star's position to its atmosphere and turns once in its 120 s period; the station spins up.
        Assert.Equal(star.GetComponent<Star>().Position, planet.atmosphereRenderer.material.GetVector(Shader.PropertyToID("_SunPos")));
        Assert.Equal(6f, Mathf.DeltaAngle(planetYaw, planet.visual.localEulerAngles.y), 0.05f);
        Assert.InRange(Body(scene, "Station").GetComponent<Rigidbody>().angularVelocity.y, 0.19f, 0.21f);

        // Props shown by density around the camera; the dust shows its first 80%.
        var cam = Camera.main.transform;
        var dust = Object.FindObjectOfType<ParallaxEnvironment>().transform.Cast<Transform>().ToList();
        var dustShown = Enumerable.Range(0, 30).Select(i => i < 24).ToList();
        AssertShownByDensity(field, cam.position);
        Assert.Equal(dustShown, dust.Select(d => d.gameObject.activeSelf));

        // A small move: dust moves against the camera, the backdrop follows and scrolls by its depth.
        var backdrop = Player.Instance.cameraController.gameBackdrop;
        var offset = backdrop.GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
        var mote = dust.First(d => Mathf.Abs(d.position.x - cam.position.x) < 60);
        var moteAt = mote.position;
        ship.transform.position += new Vector3(2, 0, 0);
        Sim.Frames(5);
        Assert.Equal(-2 * mote.GetComponent<SpaceDust>().movementScale, mote.position.x - moteAt.x, 2);
        Assert.Equal(Sim.Flat(cam.position), Sim.Flat(backdrop.transform.position));
        float depth = cam.position.y - backdrop.transform.position.y; // 200
        Assert.Equal(offset.x + 2 / depth, backdrop.GetComponent<Renderer>().material.GetTextureOffset("_MainTex").x, 4);

        // Into the field: props wrap into the camera's box and more show; the dust wraps along.
        int shown = rocks.Count(r => r.gameObject.activeSelf);
        ship.transform.position = field.Position;
        Sim.Seconds(1);
        AssertShownByDensity(field, cam.position);
        Assert.True(rocks.Count(r => r.gameObject.activeSelf) > shown + 10);
        Assert.All(dust, d => Assert.True(Mathf.Abs(d.position.x - cam.position.x) <= 100.01f && Mathf.Abs(d.position.z - cam.position.z) <= 100.01f));
        Assert.Equal(dustShown, dust.Select(d => d.gameObject.activeSelf));
        Assert.All(dust.Take(24), d => Assert.True(d.GetComponent<TrailRenderer>().clears > 0)); // no streak across the jump
    }

    [Fact]
    public void Effects_FadeAndRemoveThemselves_SoundsVary_VectorsDrawn()
    {
        var ship = Sim.Started(out var scene);
        Sim.Truce();

        // The star's flare follows its light.
        var star = Body(scene, "Star");
        star.GetComponent<Light>().intensity = 1; // from 2
        Sim.Frames(1);
        Assert.Equal(0.5f, star.GetComponent<ProFlare>().GlobalScale, 3);

        // A missile blast away from the ships: its light fades along the curve over 0.5 s; the sparks
        // gone, it goes back to the pool. A missile killed unarmed shrinks over 0.25 s, then goes back.
        var far = new Vector3(0, 0, -300);
        var blast = PrefabManager.GetInstance(scene.missilePrefab.GetComponent<Missile>().detonatePrefab);
        blast.transform.position = far;
        var missile = PrefabManager.GetInstance(scene.missilePrefab);
        missile.transform.position = far;
        missile.transform.rotation = Quaternion.Euler(0, 180, 0); // looking away from the ships
        missile.GetComponent<Health>().Kill();
        // A drop the player's tractor beam pulls in fades out once picked up.
        var drop = (ResourceDrop)Object.Instantiate(scene.resourceDrop, ship.transform.position + new Vector3(6, 0, 0), Quaternion.identity);
        Sim.Frames(9); // 0.15 s
        Assert.Equal(3 * (1 - 0.15f / 0.5f), blast.GetComponent<Light>().intensity, 1);
        Assert.True(blast.activeSelf);
        Assert.Equal(1 - 0.15f / 0.25f, missile.transform.localScale.x, 1);
        Sim.Seconds(0.5f);
        Assert.False(blast.activeSelf);
        Assert.False(missile.activeSelf);
        Assert.Equal(Vector3.one, missile.transform.localScale);
        Assert.Null(missile.GetComponent<SmoothRemove>());
        Assert.NotNull(drop.GetComponent<EffectFade>());
        Assert.All(drop.GetComponents<Collider>(), c => Assert.False(c.enabled));
        Sim.Seconds(1.1f);
        Assert.True(drop == null);

        // One added and disabled in the frame, before its Start, leaves the scale as it was.
        var rock = (ResourceDrop)Object.Instantiate(scene.resourceDrop, far, Quaternion.identity);
        rock.gameObject.AddComponent<SmoothRemove>();
        rock.gameObject.SetActive(false);
        Assert.Equal(Vector3.one, rock.transform.localScale);

        // A turret's fire sound plays the variant it chose, then chooses again.
        var sound = ((TurretModule)ship.GetModuleAt(new HexCoordinates(0, 1))).fireSound;
        AudioSource.Played.Clear();
        var chosen = Enumerable.Range(0, 12).Select(_ => { var clip = sound.GetComponent<AudioSource>().clip.name; sound.Play(); return clip; }).ToList();
        Assert.Equal(chosen, AudioSource.Played);
        Assert.Equal(new[] { "Turret Fire A", "Turret Fire B", "Turret Fire C" }, chosen.Distinct().OrderBy(n => n));

        // The raider's AI draws its steering vectors from the ship.
        var raider = GameWorld.Ships.First(s => s.name.StartsWith("Raider"));
        var visualizers = raider.GetComponentsInChildren<VectorVisualizer>();
        Assert.Equal(2, visualizers.Length);
        Assert.All(visualizers, v => Assert.Equal(new[] { v.transform.position, v.transform.position + v.vector }, new[] { v.line.GetPosition(0), v.line.GetPosition(1) }));
        Assert.True(raider.AI.interceptVis.vector.magnitude > 1);
    }

    // The tutorial's teletype at 10 characters a second: the revealed part in the text's colour, the
    // next character in the caret colour, the rest all but transparent, so all of it stays laid out.
    [Theory]
    [InlineData(0.55f, "<color=#FFFFFFFF>ABCDE</color><color=#00FF00FF>F</color><color=#00000001>GHIJ</color>")]
    [InlineData(0.85f, "<color=#FFFFFFFF>ABCDEFGH</color><color=#00FF00FF>I</color><color=#00000001>J</color>")]
    [InlineData(0.95f, "<color=#FFFFFFFF>ABCDEFGHI</color><color=#00FF00FF>J</color>")]
    [InlineData(1.05f, "ABCDEFGHIJ")]
    public void Teletype_RevealsAtItsRate_NextCharacterInCaretColour(float seconds, string shown)
    {
        Sim.Build();
        var teletype = UIManager.Instance.tutorialScreen.GetComponentInChildren<Teletype>();
        teletype.charactersPerSecond = 10;
        teletype.Text = "ABCDEFGHIJ";
        Assert.Equal("", teletype.GetComponent<Text>().text);
        Sim.Seconds(seconds);
        Assert.Equal(shown, teletype.GetComponent<Text>().text);
    }

    // ---- the demo scene

    static ExampleGrid Demo()
    {
        GameScene.BuildDemo();
        Sim.Frames(3); // cells started; the task budget's stopwatch running
        return Object.FindObjectOfType<ExampleGrid>();
    }

    [Fact]
    public void HexDemo_HoverTintsNeighbours_PressTintsRegion_BothRestore()
    {
        var grid = Demo();
        var cell = grid.AllCells.First(c => grid.GetNeighbors(c.Coordinates).Count >= 3);
        var neighbours = grid.GetNeighbors(cell.Coordinates);
        var region = new HashSet<HexCoordinates>();
        grid.FloodFill(cell.Coordinates, region);
        Assert.InRange(region.Count, neighbours.Count + 2, grid.AllCells.Count - 1); // more than the neighbours, not all
        void AssertTinted(ICollection<HexCoordinates> tinted) =>
            Assert.All(grid.AllCells, c => Assert.Equal(tinted.Contains(c.Coordinates) ? grid.hoverColor : grid.normalColor, c.Color));

        Input.mousePosition = Camera.main.WorldToScreenPoint(cell.transform.position);
        Sim.Frames(1);
        AssertTinted(neighbours);
        Input.mousePosition = new Vector3(5, 5, 0); // no cell there
        Sim.Frames(1);
        AssertTinted(new HexCoordinates[0]);

        Input.mousePosition = Camera.main.WorldToScreenPoint(cell.transform.position);
        Sim.Hold(KeyCode.Mouse0);
        Sim.Frames(1);
        AssertTinted(region);
        Sim.Release(KeyCode.Mouse0);
        Sim.Frames(1);
        AssertTinted(new HexCoordinates[0]);
    }

    // HexGrid.FloodFill on the demo grid: each region holds only cells, takes in every cell next to
    // it, and so never crosses a missing one; the regions split the grid into islands.
    [Fact]
    public void FloodFill_StopsAtHoles_RegionsPartitionTheGrid()
    {
        var grid = Demo();
        var cells = new HashSet<HexCoordinates>(grid.AllCells.Select(c => c.Coordinates));
        var six = new[] { new HexCoordinates(1, -1, 0), new HexCoordinates(1, 0, -1), new HexCoordinates(0, 1, -1), new HexCoordinates(-1, 1, 0), new HexCoordinates(-1, 0, 1), new HexCoordinates(0, -1, 1) };
        var seen = new HashSet<HexCoordinates>();
        int regions = 0;
        foreach (var start in cells.Where(c => !seen.Contains(c)))
        {
            var region = new HashSet<HexCoordinates>();
            grid.FloodFill(start, region);
            regions++;
            Assert.Subset(cells, region);
            Assert.False(region.Overlaps(seen));
            Assert.All(region, c => Assert.All(six.Where(d => cells.Contains(c + d)), d => Assert.Contains(c + d, region)));
            seen.UnionWith(region);
        }
        Assert.True(regions > 1, "the demo grid has islands");
        Assert.Equal(cells, seen);
    }

    // An operation of 20 steps, each taking sleepMs of real time, noting the frame it ran in.
    static IEnumerable Steps(List<int> done, int sleepMs)
    {
        for (int i = 0; i < 20; i++)
        {
            Thread.Sleep(sleepMs);
            done.Add(Time.frameCount);
            yield return null;
        }
    }

    [Fact]
    public void Tasks_LumpyTaskMakerSpawnsTwoASecond_EachRunsAndRemovesItself()
    {
        Demo();
        var maker = Object.FindObjectOfType<LumpyTaskMaker>();
        float NextSpawn() { while (maker.transform.childCount == 0) Sim.Frames(1); return Time.time; }
        float first = NextSpawn();
        Assert.InRange(first, 1f, 1.05f);
        var lumpy = maker.GetComponentsInChildren<LumpyTask>();
        Assert.Equal(2, lumpy.Length);
        Sim.Seconds(0.5f);
        Assert.All(lumpy, t => Assert.True(t == null));
        Assert.Equal(0, maker.transform.childCount);
        Assert.Equal(0, GameTaskManager.Instance.taskCount);
        Assert.InRange(NextSpawn() - first, 1f, 1.05f);
    }

    // GameTaskManager.RunTasks, at the end of the frames after AddTask: within the frame budget a
    // task steps on; over it, it waits for the next frame unless past its maximum time, when it
    // finishes at once; a start delay holds it. Frames run 1/60 s: 0.09 s is passed on the 6th.
    [Theory]
    [InlineData(1e6f, 0f, 1f, 0, 0, 1)]       // within budget: every step in the first frame
    [InlineData(0f, 0f, 0.09f, 2, 5, 6)]      // each step overruns: at most one a frame, then all past maxTime
    [InlineData(-1f, 0f, 0.09f, 0, 0, 6)]     // always over budget: waits, then all past maxTime
    [InlineData(1e6f, 0.09f, 1f, 0, 0, 6)]    // a start delay holds it
    public void TaskBudget_MaxTime_StartDelay(float maxFrameMS, float delay, float maxTime, int sleepMs, int mostBefore, int finishFrame)
    {
        Demo();
        GameTaskManager.Instance.maxFrameMS = maxFrameMS;
        var done = new List<int>();
        GameTaskManager.AddTask(() => Steps(done, sleepMs), delay, maxTime);
        Assert.Empty(done); // queued, not run
        Sim.Frames(finishFrame - 1);
        int before = done.Count;
        Assert.InRange(before, 0, mostBefore);
        Sim.Frames(1);
        Assert.Equal(Enumerable.Repeat(Time.frameCount, 20 - before), done.Skip(before)); // the rest at once
    }

    // ParallaxVolume.GetLocalDensity on the scene's asteroid field, its range set to 100.
    [Theory]
    [InlineData(0f, 1f, 0f, 1f)]
    [InlineData(0f, 1f, 50f, 0.5f)]
    [InlineData(0f, 2f, 50f, 0.25f)]   // the falloff power
    [InlineData(0f, 1f, 150f, 0f)]     // past the range
    [InlineData(40f, 1f, 70f, 1f)]     // a hollow disc peaks halfway between its inner radius and range
    [InlineData(40f, 1f, 55f, 0.5f)]
    [InlineData(40f, 1f, 85f, 0.5f)]
    [InlineData(40f, 1f, 20f, 0f)]     // in the hole
    [InlineData(40f, 1f, 110f, 0f)]
    [InlineData(0f, 1f, 50f, 0.25f, 0.5f)] // the peak density scales it
    [InlineData(40f, 1f, 70f, 0.5f, 0.5f)]
    public void ParallaxDensity_WithAndWithoutInnerRadius(float inner, float falloff, float distance, float expected, float peak = 1)
    {
        var field = Body(Sim.Build(), "Asteroid Field").GetComponent<ParallaxVolume>();
        field.peakDensity = peak;
        field.maxRange = 100;
        field.innerRadius = inner;
        field.falloff = falloff;
        Assert.Equal(expected, Density(field, field.Position + new Vector3(0.6f, 0, 0.8f) * distance), 3);
    }

    class FixedRandom : System.Random
    {
        readonly double value;
        public FixedRandom(double value) { this.value = value; }
        public override double NextDouble() => value;
    }

    // PrefabSelector on a scene object, between two scene prefabs: the missile (weight 1) takes
    // the first quarter of the draw, the fighter (weight 3) the rest.
    [Theory]
    [InlineData(0.0, "Missile")]
    [InlineData(0.24, "Missile")]
    [InlineData(0.26, "Fighter")]
    [InlineData(0.99, "Fighter")]
    public void PrefabSelector_FindsByName_PicksByWeight(double random, string expected)
    {
        var scene = Sim.Build();
        var selector = GameManager.Instance.gameObject.AddComponent<PrefabSelector>();
        selector.selections.Add(new PrefabSelection { prefab = scene.missilePrefab, weight = 1 });
        selector.selections.Add(new PrefabSelection { prefab = scene.fighterPrefab, weight = 3 });
        selector.Initialize();

        var picked = selector.RandomPrefab(new FixedRandom(random));
        Assert.Equal(expected, picked.name);
        Assert.Same(picked, selector.GetPrefab(expected));
        Assert.Null(selector.GetPrefab("Carrier"));
    }
}
