// Stand-in for Unity's UnityEngine Application, Debug (log to standard error) and SceneManagement.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Dutch = 9, English = 10, French = 14, German = 15, Hungarian = 18, Italian = 21, Polish = 27, Portuguese = 28,
        Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Spanish = 34, ChineseSimplified = 40, ChineseTraditional = 41,
    }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum StackTraceLogType { None, ScriptOnly, Full }

    public static class Application
    {
        static string m_PersistentDataPath;

        // The player's --user DIR; default ./UserData. Created on demand.
        public static string persistentDataPath
        {
            get
            {
                m_PersistentDataPath = m_PersistentDataPath ?? Path.GetFullPath("UserData");
                Directory.CreateDirectory(m_PersistentDataPath);
                return m_PersistentDataPath;
            }
            set { m_PersistentDataPath = value == null ? null : Path.GetFullPath(value); }
        }
        public static bool isPlaying { get { return true; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static void OpenURL(string Url) { Console.Error.WriteLine("OpenURL: " + Url); }
        public static void Quit() { PlayerLoop.QuitRequested = true; }
        public static void SetStackTraceLogType(LogType Type, StackTraceLogType StackType) { }  // Debug writes no stack traces
    }

    public static class Debug
    {
        public static void Log(object Message) { Console.Error.WriteLine(Message ?? "Null"); }
        public static void LogFormat(string Format, params object[] Args) { Log(string.Format(Format, Args)); }
        public static void LogWarning(object Message) { Log("Warning: " + Message); }
        public static void LogWarningFormat(string Format, params object[] Args) { LogWarning(string.Format(Format, Args)); }
        public static void LogError(object Message) { Log("Error: " + Message); }
        public static void LogErrorFormat(string Format, params object[] Args) { LogError(string.Format(Format, Args)); }
        public static void LogException(Exception Exception) { Log("Exception: " + Exception); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string m_Name;
        public string name { get { return m_Name; } }
    }

    // Scenes are not written: loading one only makes it the active scene's name.
    public static class SceneManager
    {
        internal static string m_ActiveScene = "";
        public static Scene GetActiveScene() { return new Scene { m_Name = m_ActiveScene }; }
        public static void LoadScene(string SceneName) { m_ActiveScene = SceneName; }
    }
}
