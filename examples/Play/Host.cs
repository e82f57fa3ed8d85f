/*
 * Builds a fresh engine state on a save folder, builds the scene, then advances the game in whole
 * frames with a fixed time step. Text commands are read one per line. Each command sets keys, axes
 * or the mouse on EngineHost, runs a set number of frames, and then clears the input it set. The
 * constructor must finish its resets before LoadScene runs. Each Frame runs start, Update and
 * LateUpdate, may rebuild the scene, and then ends the frame. Show reports the phase, tile, colour
 * and visible texts as plain lines.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Play
{
    /// <summary>
    /// The host's part of running the game: builds the scene, runs frames at the game's frame rate
    /// and feeds it input commands, one a line.
    /// </summary>
    public class Host
    {
        /// <summary>A fresh program run on the save folder, stopped once the scene is loaded.</summary>
        public Host(string saveFolder)
        {
            // The engine, pool and colour-tracker resets all come before LoadScene, so the new
            // scene's objects are created only after this clearing.
            EngineHost.Reset();
            // GetFullPath resolves a relative folder against the working directory, so the default
            // "save" becomes an absolute path under it.
            EngineHost.persistentDataPath = Path.GetFullPath(saveFolder);
            SoldaVo.TidyTileMapper.Utilities.AssetPool.ClearPools();
            ColorTracker.Reset();
            LoadScene();
        }

        /// <summary>
        /// Frames checks this between frames and Run checks it before each line, so a quit request
        /// stops both further frames and further reading.
        /// </summary>
        public bool Stopped => EngineHost.quitRequested;

        /// <summary>
        /// Scene.Build is bracketed by the begin and end calls. The constructor calls this once,
        /// and Frame calls it again after unloading when a level load is taken.
        /// </summary>
        static void LoadScene()
        {
            EngineHost.BeginSceneLoad();
            Scene.Build();
            EngineHost.EndSceneLoad();
        }

        /// <summary>
        /// Any target of zero or below falls back to 50. With a target of 30, each frame's step is
        /// 1/30 s; with none set, it is 0.02 s.
        /// </summary>
        static int FrameRate => Application.targetFrameRate > 0 ? Application.targetFrameRate : 50;

        public void Frame()
        {
            // The time step is derived from the frame rate, not the wall clock, so a command
            // script advances game time the same way on every run.
            EngineHost.BeginFrame(1f / FrameRate);
            EngineHost.RunStart();
            EngineHost.Run("Update");
            EngineHost.Run("LateUpdate");
            // A level load asked for during this frame's updates is handled only after LateUpdate:
            // the scene is unloaded and rebuilt before EndFrame.
            if (EngineHost.TakeLevelLoad())
            {
                EngineHost.UnloadScene();
                LoadScene();
            }
            EngineHost.EndFrame();
        }

        public void Frames(int count)
        {
            // The loop stops early once Stopped is true. A count of zero or less runs no frames.
            for (int i = 0; i < count && !Stopped; i++) Frame();
        }

        /// <summary>
        /// Math.Round rounds halves to even: 1.25 s at 50 fps gives 62.5, which becomes 62 frames.
        /// A negative duration runs none.
        /// </summary>
        public void Seconds(float seconds) => Frames((int)Math.Round(seconds * FrameRate));

        public void Command(string line)
        {
            // A null separator splits on any whitespace, and RemoveEmptyEntries drops the empty
            // pieces between runs of spaces, so a blank line gives no words and is ignored.
            string[] a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return;
            switch (a[0])
            {
                // A missing argument throws IndexOutOfRangeException and a bad number throws
                // FormatException. Neither is caught here, so either one ends Run.
                case "frames": Frames(int.Parse(a[1])); break;
                case "seconds": Seconds(Number(a[1])); break;
                // The key name is parsed ignoring case, so "space" matches KeyCode.Space. The key
                // is down for exactly one frame and up for the next, two frames in all.
                case "key":
                    KeyCode key;
                    if (!Enum.TryParse(a[1], true, out key)) { Console.WriteLine("Unknown command: " + line); break; }
                    EngineHost.SetKey(key, true);
                    Frame();
                    EngineHost.SetKey(key, false);
                    Frame();
                    break;
                // Form is "axis name value seconds". For example, "axis Horizontal 1 0.5" at 50
                // fps holds 1 for 25 frames, then resets the axis to 0 without running a further
                // frame.
                case "axis":
                    EngineHost.SetAxis(a[1], Number(a[2]));
                    Seconds(Number(a[3]));
                    EngineHost.SetAxis(a[1], 0);
                    break;
                // A click presses for one frame and releases on the next, because Mouse holds for
                // zero seconds and Seconds(0) runs no frames.
                case "click": Mouse(a, 0); break;
                // Form is "mouse x y seconds", with the press held at that screen point for the
                // given time.
                case "mouse": Mouse(a, Number(a[3])); break;
                // The pause lasts exactly one frame and is lifted before the next command.
                case "pause": EngineHost.Pause(true); Frame(); EngineHost.Pause(false); break;
                case "show": Console.Write(Show()); break;
                // Nothing here stops the loop directly; Run ends only when Stopped reports the
                // quit on its next check.
                case "quit": Application.Quit(); break;
                default: Console.WriteLine("Unknown command: " + line); break;
            }
        }

        /// <summary>Pressed on the first frame, held for the seconds given, released on a last frame.</summary>
        void Mouse(string[] a, float seconds)
        {
            // The frame count is 1 + round(seconds × rate) + 1. At 50 fps, "mouse 10 20 1" runs 52
            // frames and a click runs 2.
            var position = new Vector3(Number(a[1]), Number(a[2]), 0);
            EngineHost.SetMouse(position, true);
            Frame();
            Seconds(seconds);
            EngineHost.SetMouse(position, false);
            Frame();
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same whatever the machine's locale.
        /// </summary>
        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>The game phase, the player's world tile and colour, and every visible text.</summary>
        public string Show()
        {
            var sb = new StringBuilder();
            GameController game = GameController.GetInstance();
            // The Tile line is left out when there is no GameMap, and the Colour line when there
            // is no player. The Phase line is always written, as "none" if there is no controller.
            sb.AppendLine("Phase: " + (game != null ? game.currentGamePhase.ToString() : "none"));
            GameMap map = GameMap.GetInstance();
            if (map != null) sb.AppendLine("Tile: " + map.world_x + "," + map.world_y);
            if (game != null && game.player != null) sb.AppendLine("Colour: " + game.player.GetObjectColor());
            foreach (TextMesh text in (TextMesh[])UnityEngine.Object.FindObjectsOfType(typeof(TextMesh)))
            {
                // Empty texts are skipped. Newlines become a literal backslash-n, so each visible
                // text stays on one output line.
                if (!string.IsNullOrEmpty(text.text)) sb.AppendLine("Text: " + text.text.Replace("\n", "\\n"));
            }
            return sb.ToString();
        }

        /// <summary>Runs commands until the input ends or the game quits.</summary>
        public void Run(TextReader input)
        {
            // Stopped is tested before ReadLine, so after a quit no further input line is taken.
            // The end of input (a null line) also ends the loop.
            string line;
            while (!Stopped && (line = input.ReadLine()) != null) Command(line);
        }
    }
}
