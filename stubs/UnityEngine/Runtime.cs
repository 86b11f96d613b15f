// Stand-in for the Unity engine's runtime services, not the engine itself: game time, the log,
// PlayerPrefs, the application and its resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Time
    {
        internal static double ms;

        public static float time
        {
            get { return (float)(ms / 1000); }
        }

        public static float deltaTime { get; private set; }

        internal static void Advance(int frameMs)
        {
            ms += frameMs;
            deltaTime = frameMs / 1000f;
        }
    }

    public class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }

    // Kept in memory.
    public class PlayerPrefs
    {
        static readonly Dictionary<string, string> prefs = new Dictionary<string, string>();

        public static void SetString(string key, string value)
        {
            prefs[key] = value;
        }

        public static string GetString(string key)
        {
            string value;
            return prefs.TryGetValue(key, out value) ? value : string.Empty;
        }
    }

    public class Application
    {
        public static bool isEditor
        {
            get { return false; }
        }

        public static string version
        {
            get { return "1.0.0"; }
        }

        // Not Unity API: set once the player quit, so that the host stops.
        public static bool hasQuit { get; private set; }

        public static string persistentDataPath
        {
            get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "GamePlayer")).FullName; }
        }

        public static void Quit()
        {
            hasQuit = true;
            Debug.Log("Application.Quit");
        }
    }

    // Nothing is loaded here, so there is nothing to unload.
    public class Resources
    {
        public static void UnloadUnusedAssets()
        {
        }
    }
}
