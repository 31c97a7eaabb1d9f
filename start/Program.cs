/*
 * Picks a scene from the first argument ("game" by default, or "demo"), builds it, then drives the
 * engine from a line-based script read from standard input. Each line is split into words, and the
 * first word selects a command that sets input, advances frames, sends a message to an object or
 * prints the status. Keys set by hold stay down until release, while press holds them for exactly
 * one frame. Time passes only through Frames, and once the engine asks to quit, both Frames and
 * the read loop stop, so later script lines are never read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

// The host's part: builds the named scene, runs 60 frames a second on the stand-in's loop, reads
// script commands from standard input and prints a text status in place of the screen.
public static class Program
{
    public static int Main(string[] args)
    {
        var sceneName = args.Length > 0 ? args[0] : "game";
        if (sceneName == "game") GameScene.Build();
        else if (sceneName == "demo") GameScene.BuildDemo();
        else
        {
            Console.Error.WriteLine("Unknown scene '" + sceneName + "'");
            // An unknown scene name exits with code 2 before any frame runs.
            return 2;
        }
        Run(Console.In, Console.Out);
        return 0;
    }

    public static void Run(TextReader script, TextWriter output)
    {
        var pressed = new List<KeyCode>();
        string line;
        while (!Engine.QuitRequested && (line = script.ReadLine()) != null)
        {
            var words = Split(line);
            // Blank lines and lines holding only a '#' comment give no words and are skipped.
            if (words.Count == 0) continue;
            var args = words.Skip(1).ToList();
            switch (words[0])
            {
                case "hold": foreach (var k in args) Input.SetKey(Key(k), true); break;
                case "release": foreach (var k in args) Input.SetKey(Key(k), false); break;
                case "press":
                    foreach (var k in args) Input.SetKey(Key(k), true);
                    Frames(1);
                    foreach (var k in args) Input.SetKey(Key(k), false);
                    break;
                case "axis": Input.SetAxis(args[0], Number(args[1])); break;
                case "mouse": Input.mousePosition = new Vector3(Number(args[0]), Number(args[1]), 0); break;
                case "frames": Frames(int.Parse(args[0])); break;
                // Seconds become frames at 60 a second, so "wait 0.5" runs 30 frames and "wait
                // 0.01" rounds 0.6 up to 1 frame.
                case "wait": Frames((int)Math.Round(Number(args[0]) * 60)); break;
                case "call": Call(args[0], args[1], args.Count > 2 ? int.Parse(args[2]) : 0); break;
                // The demo scene is recognised by its ExampleGrid and gets the shorter demo status
                // instead of the full one.
                case "status": output.Write(Object.FindObjectOfType<ExampleGrid>() != null ? Status.Demo() : Status.Text()); break;
                default: output.WriteLine("Unknown command: " + line); break;
            }
        }
        // With no script the game still starts: it runs one second.
        if (Time.frameCount == 0) Frames(60);
        if (Engine.QuitRequested) output.WriteLine("Quit at frame " + Time.frameCount);
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n && !Engine.QuitRequested; i++) Engine.Frame();
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same way whatever the machine's locale is.
    /// </summary>
    static float Number(string text) { return float.Parse(text, System.Globalization.CultureInfo.InvariantCulture); }

    /// <summary>
    /// Parsing ignores case, so "space" and "Space" give the same key; a name that isn't a KeyCode
    /// makes Enum.Parse throw.
    /// </summary>
    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

    // A UI event: the message goes to the Nth active object of that name.
    static void Call(string objectName, string method, int index)
    {
        var targets = ((Transform[])UnityEngine.Object.FindObjectsOfType(typeof(Transform))).Where(t => t.name == objectName).ToList();
        // The index counts from 0 among matching names, in the order FindObjectsOfType returns
        // them. A miss is written to the console, not to the output writer.
        if (index >= targets.Count)
        {
            Console.WriteLine("No active object '" + objectName + "' #" + index);
            return;
        }
        targets[index].gameObject.SendMessage(method);
    }

    // Words split on spaces, a quoted name kept whole, '#' starting a comment.
    static List<string> Split(string line)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        bool quoted = false, any = false;
        foreach (var ch in line)
        {
            // A quote flips quoting and marks a word as present, so "" gives an empty word. For
            // example, call "Main Menu" Open splits into call, Main Menu and Open.
            if (ch == '"') { quoted = !quoted; any = true; continue; }
            if (!quoted && ch == '#') break;
            if (!quoted && char.IsWhiteSpace(ch))
            {
                if (any) words.Add(word.ToString());
                word.Clear();
                any = false;
                continue;
            }
            word.Append(ch);
            any = true;
        }
        if (any) words.Add(word.ToString());
        return words;
    }
}
