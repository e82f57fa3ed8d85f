// Stand-in for the Unity engine: time, input, screen, application, PlayerPrefs and Debug, all
// driven by the host through EngineHost.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), wasHeld = new HashSet<KeyCode>();
        internal static readonly bool[] mouse = new bool[3], wasMouse = new bool[3];
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && wasHeld.Contains(key);
        public static bool GetMouseButton(int button) => mouse[button];
        public static bool GetMouseButtonDown(int button) => mouse[button] && !wasMouse[button];
        public static bool GetMouseButtonUp(int button) => !mouse[button] && wasMouse[button];
        /// <summary>
        /// An axis name that was never set gives 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;

        internal static void EndFrame()
        {
            wasHeld.Clear();
            wasHeld.UnionWith(held);
            Array.Copy(mouse, wasMouse, mouse.Length);
        }
        internal static void Reset()
        {
            held.Clear();
            axes.Clear();
            Array.Clear(mouse);
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }

    public enum KeyCode
    {
        Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4,
        Joystick1Button5, Joystick1Button6, Joystick1Button7, Joystick1Button8, Joystick1Button9,
        Joystick1Button10, Joystick1Button11, Joystick1Button12, Joystick1Button13, Joystick1Button14,
        Joystick1Button15, Joystick1Button16, Joystick1Button17, Joystick1Button18, Joystick1Button19,
    }

    public static class Application
    {
        internal static int levelToLoad = -1;
        internal static bool quitting;

        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Always 0 in this stub, even after LoadLevel, unlike Unity, which gives the index of the
        /// last loaded level.
        /// </summary>
        public static int loadedLevel => 0;
        public static string persistentDataPath { get; internal set; } = "";

        /// <summary>Loads at the end of the frame, as Unity does: the host rebuilds the scene.</summary>
        public static void LoadLevel(int index) => levelToLoad = index;

        /// <summary>Sends OnApplicationQuit to every behaviour; the host stops after this frame.</summary>
        public static void Quit()
        {
            if (quitting) return;
            quitting = true;
            foreach (Component c in Registry.components.ToArray())
            {
                if (c.awoken && Registry.IsLive(c.gameObject)) Registry.Send(c, "OnApplicationQuit");
            }
        }

        internal static void Reset()
        {
            levelToLoad = -1;
            quitting = false;
            targetFrameRate = -1;
            persistentDataPath = "";
        }
    }

    /// <summary>In memory for the program run: it outlives level loads.</summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, int> values = new Dictionary<string, int>();
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static int GetInt(string key) => values.TryGetValue(key, out int v) ? v : 0;
        public static void SetInt(string key, int value) => values[key] = value;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message ?? "Null");
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + (message ?? "Null"));
        public static void LogError(object message) => Console.WriteLine("Error: " + (message ?? "Null"));
    }
}
