// Stand-in for Unity's UnityEngine display and system (Screen, Resolution, Cursor, SystemInfo, QualitySettings),
// PlayerPrefs, UnityEngine.Analytics (no analytics service) and UnityEngine.UI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    // A window of 1280x720 unless SetResolution changes it; the display offers a plain list of modes. As Unity's player,
    // it keeps the size and the screen mode it was last set to in PlayerPrefs, so the next start finds them again.
    public static class Screen
    {
        static int m_RefreshRate = 60;

        public static int width { get { return int.Parse(PlayerPrefs.GetString("Screenmanager Resolution Width", "1280")); } }
        public static int height { get { return int.Parse(PlayerPrefs.GetString("Screenmanager Resolution Height", "720")); } }
        public static bool fullScreen
        {
            get { return PlayerPrefs.GetString("Screenmanager Fullscreen mode", "3") != "3"; }
            set { PlayerPrefs.SetString("Screenmanager Fullscreen mode", value ? "1" : "3"); }
        }

        public static Resolution[] resolutions
        {
            get
            {
                return new Resolution[]
                {
                    new Resolution { width = 800, height = 600, refreshRate = 60 },
                    new Resolution { width = 1024, height = 768, refreshRate = 60 },
                    new Resolution { width = 1280, height = 720, refreshRate = 60 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 },
                };
            }
        }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = width, height = height, refreshRate = m_RefreshRate }; }
        }

        public static void SetResolution(int Width, int Height, bool FullScreen, int PreferredRefreshRate = 0)
        {
            PlayerPrefs.SetString("Screenmanager Resolution Width", Width.ToString());
            PlayerPrefs.SetString("Screenmanager Resolution Height", Height.ToString());
            fullScreen = FullScreen;
            if (PreferredRefreshRate > 0)
                m_RefreshRate = PreferredRefreshRate;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    // What this machine tells; there is no graphics device (Unity's null device).
    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int processorFrequency { get { return 0; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0"; } }
        public static int graphicsShaderLevel { get { return 0; } }
    }

    // Unity's default levels (Fastest … Fantastic); a level sets its shadow distance and vSync count.
    public static class QualitySettings
    {
        static readonly float[] m_ShadowDistance = { 15f, 20f, 20f, 40f, 70f, 150f };
        static readonly int[] m_VSync = { 0, 0, 0, 1, 1, 1 };

        public static float shadowDistance { get; set; } = 150f;
        public static int vSyncCount { get; set; } = 1;
        public static int maxQueuedFrames { get; set; } = 2;

        // The level last set, kept in PlayerPrefs as Unity's player keeps it between runs.
        public static int GetQualityLevel() { return int.Parse(PlayerPrefs.GetString("UnityGraphicsQuality", "5")); }

        public static void SetQualityLevel(int Index, bool ApplyExpensiveChanges = true)
        {
            int Level = Mathf.Clamp(Index, 0, m_ShadowDistance.Length - 1);
            PlayerPrefs.SetString("UnityGraphicsQuality", Level.ToString());
            shadowDistance = m_ShadowDistance[Level];
            vSyncCount = m_VSync[Level];
        }
    }

    // Kept in <persistentDataPath>/PlayerPrefs.ini, one escaped "key=value" a line, written on each change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> m_Values;
        static string m_FileName;

        public static string GetString(string Key, string DefaultValue = "")
        {
            string Value;
            return Load().TryGetValue(Key, out Value) ? Value : DefaultValue;
        }

        public static void SetString(string Key, string Value)
        {
            Load()[Key] = Value;
            Write();
        }

        public static void DeleteKey(string Key)
        {
            if (Load().Remove(Key))
                Write();
        }

        static Dictionary<string, string> Load()
        {
            string FileName = Path.Combine(Application.persistentDataPath, "PlayerPrefs.ini");
            if (FileName == m_FileName)
                return m_Values;
            m_FileName = FileName;
            m_Values = new Dictionary<string, string>();
            if (File.Exists(FileName))
            {
                foreach (string Line in File.ReadAllLines(FileName))
                {
                    int Equal = Line.IndexOf('=');
                    if (Equal > 0)
                        m_Values[Uri.UnescapeDataString(Line.Substring(0, Equal))] = Uri.UnescapeDataString(Line.Substring(Equal + 1));
                }
            }
            return m_Values;
        }

        static void Write()
        {
            List<string> Lines = new List<string>();
            foreach (KeyValuePair<string, string> Pair in m_Values)
                Lines.Add(Uri.EscapeDataString(Pair.Key) + "=" + Uri.EscapeDataString(Pair.Value));
            Directory.CreateDirectory(Path.GetDirectoryName(m_FileName));
            File.WriteAllLines(m_FileName, Lines);
        }
    }
}
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4 }
}
namespace UnityEngine.Analytics
{
    // There is no analytics service: the privacy page cannot be fetched and no opt-out status comes back.
    public static class DataPrivacy
    {
        public static void FetchPrivacyUrl(Action<string> Success, Action<string> Failure = null)
        {
            if (Failure != null)
                Failure("no analytics service");
        }

        public static void FetchOptOutStatus(Action<bool> OptOutAction = null)
        {
        }
    }
}
namespace UnityEngine.UI
{
    // CMenuItem.cs names the namespace but none of its types.
    public class Text
    {
    }
}
