using System;
using System.IO;
using System.Linq;
using UnityEngine;

// The host's part for tests: a fresh game scene, frames, keys and captured log lines.
static class Sim
{
    // Static game state survives scenes (as in the engine), so it is reset before each build.
    public static GameScene Build()
    {
        GameManager.Context = GameManager.GameContext.IN_GAME;
        GameManager.unpausedTimeScale = 1;
        return GameScene.Build();
    }

    // A built scene run past the start's quick save and load (0.4 s): the player ship as loaded.
    public static Ship Started(out GameScene scene)
    {
        scene = Build();
        Seconds(1);
        return Player.PlayerShip;
    }

    public static Ship Started() { return Started(out _); }

    // The scene's raiders stop counting the player as an enemy, so a long run measures the player
    // alone (they would otherwise close in and shoot from about ten seconds on).
    public static void Truce() { TeamManager.SetDisposition(TeamId.PLAYER, TeamId.LEGION, 0); }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Frame();
    }

    public static void Seconds(float seconds) { Frames((int)Math.Round(seconds * 60)); }

    public static void Hold(params KeyCode[] keys) { foreach (var k in keys) Input.SetKey(k, true); }

    public static void Release(params KeyCode[] keys) { foreach (var k in keys) Input.SetKey(k, false); }

    // Keys down for one frame.
    public static void Press(params KeyCode[] keys)
    {
        Hold(keys);
        Engine.Frame();
        Release(keys);
    }

    // Runs the action and returns what it printed (the game's log lines).
    public static string Log(Action action)
    {
        var previous = Console.Out;
        var captured = new StringWriter();
        Console.SetOut(captured);
        try { action(); }
        finally { Console.SetOut(previous); }
        return captured.ToString();
    }

    public static Ship Enemy(string name) { return GameWorld.Ships.First(s => s != null && s.name.StartsWith(name)); }

    public static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0, v.z); }
}
