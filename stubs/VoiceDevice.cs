// Stand-ins for the phone's microphone and speaker (devices) and for the voice SDKs' cloud storage
// (a folder on this machine), shared by the YunVa and GME stand-ins.
using System;
using System.IO;

namespace VoiceDevice
{
    public static class Microphone
    {
        // What the microphone hears and how loud (0 to 100): set by the host.
        public static string text = string.Empty;
        public static int level;

        static double startMs = -1;

        public static bool recording
        {
            get { return startMs >= 0; }
        }

        public static void Start()
        {
            startMs = UnityEngine.Time.ms;
        }

        // Ends the recording: its duration in ms of game time, at most maxMs, or -1 when none runs.
        public static int Stop(int maxMs)
        {
            int duration = recording ? (int)Math.Min(UnityEngine.Time.ms - startMs, maxMs) : -1;
            startMs = -1;
            return duration;
        }

        // A recording file holds its duration and the text heard.
        public static void Save(string path, int duration)
        {
            File.WriteAllText(path, duration + "\n" + text);
        }

        public static int Duration(string path)
        {
            return int.Parse(File.ReadAllLines(path)[0]);
        }

        public static string Heard(string path)
        {
            string content = File.ReadAllText(path);
            return content.Substring(content.IndexOf('\n') + 1);
        }
    }

    public static class Speaker
    {
        // The text of the recording being played, until stopped.
        public static string playing;

        public static bool Play(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            playing = Microphone.Heard(path);
            UnityEngine.Debug.Log("speaker: " + playing);
            return true;
        }

        public static void Stop()
        {
            playing = null;
        }
    }

    public static class CloudStore
    {
        public static string folder
        {
            get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "VoiceCloudStore")).FullName; }
        }

        // Copies the file in and answers its id, or null when there is no file.
        public static string Upload(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            string id = Guid.NewGuid().ToString("N");
            File.Copy(path, Path.Combine(folder, id));
            return id;
        }

        public static bool Download(string id, string path)
        {
            string stored = Path.Combine(folder, id ?? string.Empty);
            if (string.IsNullOrEmpty(id) || !File.Exists(stored))
            {
                return false;
            }
            File.Copy(stored, path, true);
            return true;
        }
    }
}
