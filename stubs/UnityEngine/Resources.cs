// Stand-in for Unity's UnityEngine.Resources and TextAsset: assets are read from <output>/Resources/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];
        public byte[] bytes { get { return m_Bytes; } }
        public string text { get { using (var Reader = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true)) return Reader.ReadToEnd(); } }
    }

    public static class Resources
    {
        // Loaded assets by path (Unity hands back the same object on each load).
        internal static Dictionary<string, List<Object>> m_Cache = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);

        // File extension → asset type; a TextAsset is the file itself, .txt or .bytes; a prefab lists one component type a line.
        static readonly (string Ext, Type Kind)[] m_Kinds =
        {
            ("", typeof(TextAsset)), (".txt", typeof(TextAsset)), (".bytes", typeof(TextAsset)), (".prefab", typeof(GameObject)),
            (".mat", typeof(Material)), (".shader", typeof(Shader)), (".png", typeof(Texture2D)), (".jpg", typeof(Texture2D)),
            (".tga", typeof(Texture2D)), (".ttf", typeof(Font)), (".otf", typeof(Font)), (".ogg", typeof(AudioClip)), (".wav", typeof(AudioClip)),
        };

        static string BaseDir { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string AssetPath) { return Load(AssetPath, typeof(Object)); }
        public static T Load<T>(string AssetPath) where T : Object { return (T)Load(AssetPath, typeof(T)); }
        public static Object Load(string AssetPath, Type AssetType)
        {
            if (!m_Cache.TryGetValue(AssetPath, out List<Object> Loaded))
                m_Cache[AssetPath] = Loaded = new List<Object>();
            foreach (var O in Loaded)
                if (AssetType.IsInstanceOfType(O))
                    return O;
            string Name = Path.GetFileName(AssetPath);
            Object Asset = null;
            foreach (var (Ext, Kind) in m_Kinds)
                if (AssetType.IsAssignableFrom(Kind) && FindEntry(AssetPath + Ext, false) is string File)
                {
                    Asset = Read(File, Kind, Name);
                    break;
                }
            // Art and sound are not shipped: a typed load of one gets a blank placeholder.
            if (Asset == null && AssetType != typeof(Object) && AssetType != typeof(TextAsset) && AssetType != typeof(GameObject) && !AssetType.IsAbstract)
                Asset = Placeholder(AssetType, Name);
            if (Asset != null)
                Loaded.Add(Asset);
            return Asset;
        }

        public static Object[] LoadAll(string FolderPath, Type AssetType)
        {
            var List = new List<Object>();
            string Dir = FindEntry(FolderPath, true);
            if (Dir == null)
                return List.ToArray();
            foreach (string File in Directory.GetFiles(Dir, "*", SearchOption.AllDirectories))
                foreach (var (Ext, Kind) in m_Kinds)
                    if (Ext != "" && AssetType.IsAssignableFrom(Kind) && File.EndsWith(Ext, StringComparison.OrdinalIgnoreCase))
                    {
                        string Rel = Path.GetRelativePath(BaseDir, File).Replace('\\', '/');
                        Object O = Load(Rel.Substring(0, Rel.Length - Ext.Length), Kind);
                        if (O != null && !List.Contains(O))
                            List.Add(O);
                    }
            return List.ToArray();
        }

        /// <summary>
        /// A GameObject or component is taken out of the cache here like any other asset, unlike
        /// Unity, which rejects both in UnloadAsset.
        /// </summary>
        public static void UnloadAsset(Object AssetToUnload)
        {
            foreach (var Loaded in m_Cache.Values)
                Loaded.Remove(AssetToUnload);
        }

        static Object Read(string File, Type Kind, string Name)
        {
            if (Kind == typeof(TextAsset))
                return new TextAsset { name = Name, m_Bytes = System.IO.File.ReadAllBytes(File) };
            // A found image, shader, font or sound file is never read; it yields the same blank
            // placeholder as a missing one, unlike Unity, which loads the file's contents.
            if (Kind != typeof(GameObject))
                return Placeholder(Kind, Name);
            // A prefab is a template: inactive-not-in-scene until Instantiate clones it.
            var Go = new GameObject(Name, false);
            foreach (string Line in System.IO.File.ReadAllLines(File))
            {
                string TypeName = Line.Trim();
                if (TypeName.Length == 0 || TypeName.StartsWith("#") || TypeName == "Transform")
                    continue;
                Type T = FindType(TypeName);
                if (T == null)
                    Debug.LogWarningFormat("Prefab '{0}': unknown component '{1}'", File, TypeName);
                else
                    Go.AddComponent(T);
            }
            return Go;
        }

        static Object Placeholder(Type Kind, string Name)
        {
            var O = (Object)PlayerLoop.Create(Kind);
            O.name = Name;
            return O;
        }

        // The type by its full name, or by its short name in the global namespace or UnityEngine.
        static Type FindType(string Name)
        {
            foreach (var Assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var T in new[] { Assembly.GetType(Name), Assembly.GetType("UnityEngine." + Name) })
                    if (T != null && typeof(Component).IsAssignableFrom(T))
                        return T;
            return null;
        }

        // Finds a file (or folder) under the base folder, case-insensitively as Unity does.
        static string FindEntry(string RelPath, bool Folder)
        {
            string Current = BaseDir;
            string[] Parts = RelPath.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < Parts.Length; i++)
            {
                if (!Directory.Exists(Current))
                    return null;
                bool WantFolder = Folder || i < Parts.Length - 1;
                string Found = null;
                foreach (string Entry in WantFolder ? Directory.GetDirectories(Current) : Directory.GetFiles(Current))
                    if (string.Equals(Path.GetFileName(Entry), Parts[i], StringComparison.OrdinalIgnoreCase) && (Found == null || Path.GetFileName(Entry) == Parts[i]))
                        Found = Entry;
                if (Found == null)
                    return null;
                Current = Found;
            }
            return Parts.Length == 0 && !Folder ? null : Current;
        }
    }
}
