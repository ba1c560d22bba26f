using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.InteropServices;

using System.Threading;                                     // for Thread

using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Open and Create return a CTooTextFile in place of this class for text mode; the virtual read and
/// write members here are the binary versions, each one using m_BinReader or m_BinWriter.
/// </summary>
public class CTooFile
{
    /// <summary>
    /// Underlying stream for disk and memory files. It stays null for content built from a
    /// TextAsset, and Read, ReadBytes, GetSize and GetPosition then switch to m_BinReader or
    /// m_Size.
    /// </summary>
    public Stream                   m_Hd;
    public BinaryReader             m_BinReader;                        // Binary file for read only
    BinaryWriter                    m_BinWriter;                        // Binary file for write only
    /// <summary>
    /// Read by GetSize only when m_Hd is null. It holds the asset's byte count in binary mode or
    /// its character count in text mode.
    /// </summary>
    long                            m_Size;
    /// <summary>
    /// Write time of the disk file, copied from its FileInfo by Open and returned by GetDate(). It
    /// keeps its default value for created files and for asset content.
    /// </summary>
    DateTime                        m_LastWriteTime;

    /// <summary>
    /// Workshop mods named for loading that were not available yet; AddModPath(CWorkshopItem)
    /// queues them here instead of giving them a search path. The list is null until the first such
    /// item.
    /// </summary>
    public static List<CWorkshopItem> m_ModInDownload;

    /// <summary>
    /// Prefix that LoadAllTexture puts on a resource texture's name once a mod file has replaced
    /// it, so that later mod folders skip that name. It is stripped again before the array is
    /// returned.
    /// </summary>
    const string            es_ModTag = "#Modded#";

    /// <summary>
    /// Every lookup walks this chain from m_First, so the first entry that holds a file supplies
    /// it. It is null until InitModding finds a Load value, and it is left alone when mods are
    /// turned off with #None#.
    /// </summary>
    public static CChainList                m_ModPath = null;                                           // The mod paths used for partial mods (Partial + Complete)
    /// <summary>
    /// Local mod folders first, then workshop mods, as built by InitModding. AddModPath marks the
    /// entries it adds as selected and moves them ahead of the unselected ones.
    /// </summary>
    public static CModPath[]                m_AllMod      = null;                                       // All existing mods (Use for mod display)
    public static CTooIni                   m_ModIni;                                                   // Mods ini reference

    /// <summary>
    /// LoadTexture and GetTextAsset search this bundle while m_UsingAssetBundle is set. A null
    /// bundle makes those lookups find nothing.
    /// </summary>
    public static AssetBundle               m_AssetBundle;                                              // Current loaded asset bundle
    /// <summary>
    /// When true, content lookups go to m_AssetBundle only; when false they go to Resources.
    /// </summary>
    public static bool                      m_UsingAssetBundle;                                         // Are we using asset bundles to load files
    public static bool                      m_LoadAssetDirectlyInsteadOfBundle;                         // A Game can use asset bundle and then disable the use if it was important to load stuff from direct asset. (Now useless but can be used for other thing)
    /// <summary>
    /// Read by ReadAllFile: when set, a TextAsset it read stays loaded instead of going to
    /// Resources.UnloadAsset.
    /// </summary>
    public static bool                      m_ForceDirectLoading;                                       // If true, doesn't unload resource image (for custom pictures)
    /// <summary>
    /// Tried in this order, and the first extension whose file opens wins, so a .jpg hides a .png
    /// of the same name.
    /// </summary>
    public static readonly string[]         m_TextureExtension = new string[] { ".jpg", ".png", ".tga" };

    //--------------------------------------------------------

    public class CLoadedFile : CChainElement
    {
        /// <summary>
        /// Node for a texture that exists only in a mod folder and has no Resources counterpart.
        /// LoadAllTexture keys it by the file name without extension, compared with exact case.
        /// </summary>
        public string           m_Name;
        public Texture2D        m_Texture;
    };

    //--------------------------------------------------------

    public static bool              m_LastFileIsAnAsset;                                 // Signal that we loaded a file from an asset (and then we should not destroy it)
    /// <summary>
    /// Each Open sets this to false at its start and to true once a disk file was found, even when
    /// opening that file then threw.
    /// </summary>
    public static bool              m_OpenFromOutside;                                   // Signal that the file is in the outside .exe world or not
    /// <summary>
    /// Holds the file Open found. It is null when no disk candidate existed, because NewFileInfo
    /// returns null for a missing file.
    /// </summary>
    public static FileInfo          m_FileInfo;                                          // File info of the last opened file       
    /// <summary>
    /// Open stores the full disk path here. GetTextAsset overwrites it with the bundle asset name,
    /// or with null for Resources.
    /// </summary>
    public static string            m_LastFileDirectPath;                                // If the opened file is from Asset (Resource of bundle) this will not be null, then it can be reloaded without memory leak
    /// <summary>
    /// Open sets this to the file's write time, or to DateTime.Now when the file existed but
    /// couldn't be opened.
    /// </summary>
    public static DateTime          m_LastFileLastWriteTime;                             // Last write time of the last opened file (The date the file was saved)
    /// <summary>
    /// GetContent sets this; it is also false when the file couldn't be opened.
    /// </summary>
    public static bool              m_IsContent;                                         // Signal that the last file read by GetContent was an encrypted content file

    /// <summary>
    /// Returned by FindFilesDirect when the search throws, so callers get a zero-length array
    /// instead of null. One instance is shared by all such calls.
    /// </summary>
    private static readonly string[]        m_NoFileFound = new string[0];
    /// <summary>
    /// Scratch set of lowercased names used by FindFiles and MarkDuplicate. It is created on first
    /// use and cleared before FindFiles returns.
    /// </summary>
    static HashSet<string>                  m_FoundFileHash;
    /// <summary>
    /// Scratch list that a single LoadAllTexture call fills and then empties.
    /// </summary>
    private static CChainList               m_LoadingFileList = new CChainList();        // Loading file linked list, (used by LoadAllTexture)

    public CTooFile()
    {
        m_Hd                = null;
        m_Size              = 0;
    }


    //--------------------------------------------------------
    //  RETURN : The game build date
    //--------------------------------------------------------

    static public DateTime GetBuildDate()
    {
        // The date comes from the build year, month and day fields in CToo; the DateTime
        // constructor throws if they don't form a valid date.
        return new DateTime(CToo.m_SubBuildYear, CToo.m_SubBuildMonth, CToo.m_SubBuildDay);
    }

    //--------------------------------------------------------
    //  RETURN : Check if the path is/start with a relative path
    //--------------------------------------------------------

    static public bool IsRelativePath(string Path)
    {
        // A name counts as absolute when it starts with "./", "/" or "~", or when its second
        // character is ':' as in a drive letter. "Mods/a.txt" and "../a.txt" give true; "./a.txt",
        // "/tmp" and "C:/x" give false. The result decides whether base and mod folders get
        // prefixed to the name.
        Char C0 = CToo.GetChar(Path, 0);
        return ((C0 != '.' || CToo.GetChar(Path, 1) != '/') && C0 != '/' && C0 != '~' && CToo.GetChar(Path, 1) != ':');
    }

    //--------------------------------------------------------
    //  RETURN : Initialize mod global param
    //--------------------------------------------------------

    static public string InitModding(string SteamTag = "Steam->")
    {
        //--- Check -ModsIni flag -----------------------------

        string[] Args           = Environment.GetCommandLineArgs();
        // Returns the Profile value of the active mods ini. It returns null when that value is
        // missing or when mods are disabled with "-ModsIni #None#".
        string  IniFile         = null;
        string  GameProfile     = null;
        // DownState is used as the number of workshop slots reserved in m_AllMod below.
        int     DownState       = CSteam.GetWorkshopItemList();

        // The loop stops one short of the end so the flag always has a following value; a trailing
        // -ModsIni with nothing after it is ignored. The flag match ignores case.
        if (Args != null)
            for (int i = 0; i < Args.Length - 1; i++)
                if (String.Compare(Args[i], "-ModsIni", true) == 0)
                {
                    IniFile = Args[i + 1];
                    break;
                }

        // #None#, in any case, skips all mod setup: m_ModIni, m_AllMod and m_ModPath are left
        // untouched and null is returned.
        if (IniFile == null || String.Compare(IniFile, "#None#", true) != 0)
        {
            if (IniFile == null)
            {
                // Without the flag, Mods.ini comes from the base path. When it is missing it is
                // written with BasePath=Mods and Load=<All>, so a first run loads every mod.
                m_ModIni = new CTooIni("Mods.ini", false, false);              // Active Ini will be in the base path

                if (!CTooFile.Exist("Mods.ini", true))
                {
                    m_ModIni.SetValue("Mod", "BasePath", "Mods");   
                    m_ModIni.SetValue("Mod", "Load", "<All>");
                    m_ModIni.Save(null);                                    // Save the mods.ini to create it
                }
            }
            else
                m_ModIni = new CTooIni(IniFile, true, false);              // Active Ini will be in the base path

            //--- Add mod path ---------------------------------

            string  ModPath     = m_ModIni.GetString("Mod", "BasePath", "Mods");
            string  ModLoad     = m_ModIni.GetString("Mod", "Load",     "<All>");
            GameProfile         = m_ModIni.GetString("Mod", "Profile",  null      );

            // BasePath is made absolute under the persistent data folder when it is relative,
            // created if missing, and given a trailing slash so that folder names and Load entries
            // can be appended directly.
            ModPath                     = AddPath(ModPath, true);
            CreateDir(ModPath);                                          // Create the base mods directory if not existing
            ModPath                     = ModPath + "/";

            // AddBasePath is false because ModPath is already resolved. The result is null when
            // the listing throws, and it holds full paths that start with ModPath.
            string[] ListMod            = FindFolders(ModPath, "*.*", false);

            // m_AllMod is rebuilt only when there is at least one local folder or DownState is
            // positive. Local folders fill the first ListModNb slots and workshop items of type
            // e_Mod follow from slot ListModNb on.
            if ((ListMod != null && ListMod.Length > 0) || DownState > 0)
            {
                int     ListModNb           = (ListMod != null) ? ListMod.Length : 0;
                m_AllMod                    = new CModPath[DownState + ListModNb];
                if (ListMod != null)
                {
                    for (int i = 0; i < ListMod.Length; i++)
                        m_AllMod[i] = new CModPath(ListMod[i] + "/", false);
                }

                if (CSteam.m_WorkshopItem != null)
                {
                    int Pt              = ListModNb;
                    for (int i = 0; i < CSteam.m_WorkshopItem.Length; i++)
                    {
                        CWorkshopItem   Item    = CSteam.m_WorkshopItem[i];
                        if (Item.m_BaseType == CWorkshopItem.EBaseType.e_Mod)
                            (m_AllMod[Pt++] = new CModPath(Item.m_Folder + "/", false)).m_Item = Item;
                    }
                }
            }

            // Load is a comma list. "<None>" is skipped and "<All>" adds every folder and every
            // non-addon workshop item. A "Steam->" prefix names a workshop item; anything else is
            // a folder under the base mods path. The list order sets the mod search order: each
            // entry goes to the head of the chain, so the last listed mod is searched first.
            if (ModLoad != null)
            {
                // Each call builds a new chain, and the ini's Load list decides what goes in it.
                m_ModPath                   = new CChainList();

                foreach (string Mod in CToo.GetToken(ModLoad, ','))
                {
                    if (String.Compare(Mod, "<None>", true) != 0)
                    {
                        // <All> adds entries without ReOrder, so a folder already placed by an
                        // earlier Load entry keeps its position. Local folders go in before
                        // workshop items, and addons are left out.
                        if (String.Compare(Mod, "<All>", true) == 0)
                        {
                            if (ListMod != null)
                                for (int i = 0; i < ListMod.Length; i++)
                                    AddModPath(ListMod[i]);

                            if (CSteam.m_WorkshopItem != null)
                            {
                                for (int i = 0; i < CSteam.m_WorkshopItem.Length; i++)
                                    if (CSteam.m_WorkshopItem[i].m_BaseType != CWorkshopItem.EBaseType.e_Addon)
                                        AddModPath(CSteam.m_WorkshopItem[i]);
                            }
                        }
                        else if (CToo.StartsWith(Mod, SteamTag, 0))
                        {
                            // The text after the tag is looked up as a workshop item. An unknown
                            // item is skipped without a message; an addon only logs a warning.
                            string          Path    = Mod.Substring(SteamTag.Length);
                            CWorkshopItem   Item    = CSteam.FindItem(Path);
                            if (Item != null)
                            {
                                if (Item.m_BaseType != CWorkshopItem.EBaseType.e_Addon)
                                    AddModPath(Item, true);
                                else
                                    Debug.LogWarning("CSteam.Item " + Item.m_Id + " isn't a Mod");
                            }
                        }
                        else
                            AddModPath(Mod, ModPath, true);
                    }
                }
            }
        }

        return GameProfile;
    }

    //--------------------------------------------------------

    private static void AddModPath(CWorkshopItem Item, bool ReOrder = false)
    {
        // An item that isn't available yet is queued in m_ModInDownload and gets no search path in
        // this pass.
        if (!Item.Available())
        {
            if (m_ModInDownload == null)
                m_ModInDownload = new List<CWorkshopItem>();

            m_ModInDownload.Add(Item);
            return;
        }

        // Workshop folders are already full paths, so no base path is prefixed. The returned
        // CModPath keeps a link to the item.
        CModPath                Path    = AddModPath(Item.m_Folder, null, ReOrder);
        Path.m_Item             = Item;
    }

    //--------------------------------------------------------
    //  Check if the specified mod path already exist to add it or not in the mod path list
    //--------------------------------------------------------
    private static CModPath AddModPath(string List, string BasePath = null, bool ReOrder = false)
    {
        // The path gets a trailing slash and is prefixed with BasePath when one is given: ("Foo",
        // "/data/Mods/") gives "/data/Mods/Foo/".
        string  Path    = List + "/";
        if (BasePath != null)
            Path        = BasePath + Path;

        // The duplicate check ignores case, so a folder listed twice in Load gives a single chain
        // entry.
        CModPath    Add = (CModPath)m_ModPath.m_First;
        while (Add != null)
        {
            if (String.Compare(Add.m_Path, Path, true) == 0)
                break;

            Add         = (CModPath)Add.m_Next;
        }

        if (Add == null)
        {
            Add         = new CModPath(Path, true);
            m_ModPath.Add(Add);
            Debug.LogFormat("Mod Path added : {0}", Path);
        }
        else
        {
            // A path listed again with ReOrder moves to the head of the chain, as a new one does.
            // Lookups walk the chain from the first element, so its position decides which mod wins.
            if (ReOrder && Add.m_Prev != null)      // If ReOrder, move it at the head of chain
            {
                m_ModPath.Remove(Add);
                m_ModPath.Add(Add);
            }
        }

        // Get the mod in all mod if it exist ... this move will allow to reorder the mod in the mod select menu

        for (int i = 0; m_AllMod != null && i < m_AllMod.Length; i++)
        {
            // This match is case-sensitive, unlike the chain lookup above.
            if (m_AllMod[i].m_Path == Add.m_Path)
            {
                m_AllMod[i].m_Selected      = true;

                // Moves the newly selected entry to the slot just after the nearest selected entry
                // before it, so selected mods gather at the front in the order they were added.
                // With [A,B,C] and C selected first, k runs 1, 0, -1 without finding a selected
                // entry, and slots 0 and 2 swap to give [C,B,A]. Selecting A next stops at k=0 (C)
                // and swaps slots 1 and 2, giving [C,A,B].
                for (int k = i - 1; k >= -1; k--)
                    if (k < 0 || m_AllMod[k].m_Selected == true)
                    {
                        // When the entry already sits just after a selected entry, or at index 0,
                        // nothing moves.
                        if (k != i - 1)
                            CToo.Swap(ref m_AllMod[k + 1], ref m_AllMod[i]);

                        break;
                    }

                break;
            }
        }

        return Add;
    }

    //--------------------------------------------------------
    //  RETURN :
    //--------------------------------------------------------

    public static Texture2D NewTexture2D(bool MipMap = false, bool Linear = false)
    {
        // An empty ARGB32 texture; LoadImage or the TGA loader resizes it to the image's
        // dimensions.
        Texture2D   Pic     = new Texture2D(0, 0, TextureFormat.ARGB32, MipMap, Linear);
        Pic.filterMode      = FilterMode.Bilinear;

        return Pic;
    }

    //--------------------------------------------------------
    //  RETURN :
    //--------------------------------------------------------

    public static Texture2D[] LoadAllTexture(string Path)
    {
        // It's the only function that lists all the textures currently
        // in the application data path in release mode. Otherwise it
        // only lists the supplied assets from the /Assets folder during playmode.

        UnityEngine.Object[]    OldPic      = Resources.LoadAll(Path, typeof(Texture2D));
        // Only relative paths get mod overrides. Mod folders are searched in chain order, and
        // within each folder by the order of m_TextureExtension.
        if (IsRelativePath(Path) && m_ModPath != null)
        {
            CModPath        ModPath     = (CModPath)m_ModPath.m_First;
            while (ModPath != null)
            {
                string      FullPath    = ModPath.m_Path + Path;

                foreach (string TextureExt in m_TextureExtension)
                {
                    // Mod paths are already full paths, so no base path is added. A missing folder
                    // gives an empty array.
                    string[]    ToAdd    = FindFilesDirect(FullPath, "*" + TextureExt, false);
                    if (ToAdd == null)
                        continue;

                    foreach (string Name in ToAdd)
                    {
                        int         i, Nb;

                        // The key is the bare file name without extension:
                        // ".../Mods/A/Tiles/Grass.png" gives "Grass".
                        string      NameAdd     = PutExt(GetName(Name), string.Empty);
                        string      NameMod     = es_ModTag + NameAdd;

                        // Matches resource names without regard to case. The first mod file
                        // carrying a resource's name replaces it and tags it with es_ModTag; a
                        // later file that meets the tagged name stops the scan, so the first mod
                        // in the chain, and within it the first extension, wins. Example: with
                        // Resources Grass and Rock, mod A holding Grass.png and Tree.png, and mod
                        // B holding Grass.jpg, the result is [Grass from A, Rock, Tree].
                        for (i = 0, Nb = OldPic.Length; i < Nb; i++)
                        {
                            if (String.Compare(OldPic[i].name, NameAdd, true) == 0)
                            {
                                Texture2D   Pic     = NewTexture2D();
                                CTooFile    Fp      = Open(Name, FileAccess.Read, false); // By default textures are not readable
                                Pic.LoadImage(Fp.ReadAll());
                                Pic.name            = es_ModTag + OldPic[i].name;
                                OldPic[i]           = Pic;
                                Fp.Close();

                                break;
                            }
                            else if (String.Compare(OldPic[i].name, NameMod, true) == 0)
                                break;
                        }

                        // i < Nb means the name matched a resource, whether it was replaced now or
                        // already taken, so the file never becomes an extra texture.
                        if (i < Nb)
                            continue;

                        // Extra textures are unique by name with exact case, and the first one
                        // found wins.
                        CLoadedFile     Load    = (CLoadedFile)m_LoadingFileList.m_First;
                        while (Load != null)
                        {
                            if (Load.m_Name == NameAdd)
                                break;

                            Load    = (CLoadedFile)Load.m_Next;
                        }

                        if (Load == null)
                        {
                            CTooFile    Fp          = Open(Name, FileAccess.Read, false);
                            Load                    = new CLoadedFile();
                            Load.m_Name             = NameAdd;
                            Load.m_Texture          = NewTexture2D();
                            Load.m_Texture.LoadImage(Fp.ReadAll());
                            Load.m_Texture.name     = NameAdd;
                            m_LoadingFileList.Add(Load);

                            Fp.Close();
                        }
                    }
                }

                ModPath     = (CModPath)ModPath.m_Next;
            }
        }

        // The result holds the resource textures in LoadAll order, then the mod-only textures in
        // list order.
        Texture2D[]     NewPic      = new Texture2D[OldPic.Length + m_LoadingFileList.m_Count];
        for (int i = 0; i < OldPic.Length; i++)
        {
            // The tag only matters during the scan; it is removed so callers see the plain
            // resource names.
            if (CToo.StartsWith(OldPic[i].name, es_ModTag, 0))
                OldPic[i].name  = OldPic[i].name.Substring(es_ModTag.Length);

            NewPic[i]           = OldPic[i] as Texture2D;
            // A null slot here is logged and left in the returned array.
            if (NewPic[i] == null)
                Debug.LogError("Problem with " + OldPic[i].name);
        }

        if (m_LoadingFileList.m_Count > 0)
        {
            int         Pt       = OldPic.Length;
            CLoadedFile Load     = (CLoadedFile)m_LoadingFileList.m_First;
            while (Load != null)
            {
                NewPic[Pt++]    = Load.m_Texture;
                Load            = (CLoadedFile)Load.m_Next;
            }

            // Cleared so the static list starts empty on the next call.
            m_LoadingFileList.Clear();
        }

        return NewPic;
    }

    //--------------------------------------------------------

    public static Texture2D LoadTextureInPath(string Name, bool MipMap, bool markNonReadable = true, bool Linear = false)
    {
        int             m, Nb;
        CTooFile        Fp;
        Texture2D       Pic;

        // Name has no extension; each entry of m_TextureExtension is appended in turn. Modding
        // false keeps Open out of the mod chain, which LoadTexture walks itself.
        Nb          = m_TextureExtension.Length;
        for (m = 0; m < Nb; m++)
        {
            string      CurExt      = m_TextureExtension[m];
            if ((Fp = Open(Name + CurExt, FileAccess.Read, false)) != null)
            {
                // An empty file under the first matching extension ends the search with null, and
                // the remaining extensions aren't tried.
                if (Fp.GetSize() == 0)
                {
                    Fp.Close();
                    return null;
                }

                Pic     = NewTexture2D(MipMap, Linear);
                // TGA files go through CToo.LoadImageTGA. A failure there is only logged, and the
                // texture is still named and returned with whatever the loader left in it.
                if (CurExt == ".tga")
                {
                    try
                    {
                        CToo.LoadImageTGA(Pic, Fp, Name, markNonReadable);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogWarningFormat("Warning: couldn't load image '{0}.tga' ({1})", Name, e);
                    }
                }
                else
                    Pic.LoadImage(Fp.ReadAll(), markNonReadable);

                Pic.name    = Name;
                Fp.Close();

                Pic.anisoLevel      = 6;

                return Pic;
            }
        }

        return null;
    }

    //--------------------------------------------------------
    //  RETURN : True if has written the file else false
    //--------------------------------------------------------

    public static bool WriteAllFile(string Filename, string Text)
    {
        // CreateText resolves a relative name under the base path and truncates any existing file.
        CTooFile    File    = CreateText(Filename);
        if (File == null)
        {
            UnityEngine.Debug.LogWarningFormat("Warning: couldn't create file '{0}'\n", Filename);
            return false;
        }
        
        File.WriteString(Text);
        Close(ref File);

        return true;
    }

    //--------------------------------------------------------
    //  RETURN : The file text or null if the file doesn't exist
    //--------------------------------------------------------

    public static string ReadAllFile(string Name, bool ReturnEmpty = false)
    {
        // The file is looked up on disk first (base path, direct path, then mods, through
        // OpenText), and a TextAsset is tried only when the caller isn't already on another
        // thread.
        bool        WasOnAnotherThread      = CGameSys.m_OnAnotherThread;
        CGameSys.m_OnAnotherThread    = true; // Don't load anything from memory, automatically set to true
        
        CTooTextFile    Fp  = OpenText(Name);
        // The flag is restored right after the open, so the asset fallback below sees the caller's
        // real thread state.
        CGameSys.m_OnAnotherThread    = WasOnAnotherThread;
            
        if (Fp != null)
        {
            string      Content     = Fp.ReadAll();
            Fp.Close();

            return Content;
        }

        // The asset is read here, not inside Open, so it can stay loaded when m_ForceDirectLoading
        // is set; Open always unloads it.
        if (!WasOnAnotherThread)
        {
            TextAsset       Txt     = GetTextAsset(Name, true);
            if (Txt != null)
            {
                string  Content     = Txt.text;
                if (!m_ForceDirectLoading)
                    Resources.UnloadAsset(Txt);

                return Content;
            }
        }

        // ReturnEmpty chooses "" over null for a missing file; GetContent passes true.
        return ReturnEmpty ? string.Empty : null;
    }

    //------------------------------------------------------------------

    public static Texture2D LoadTexture(string Name, out bool LastFileIsAnAsset, bool Needed = false, bool MipMap = false, bool markNonReadable = true, bool Linear = false)
    {
        // The static flag is copied right after the load, so the caller gets this call's value
        // even if another load follows.
        Texture2D       Pic     = LoadTexture(Name, Needed, MipMap, markNonReadable, Linear);

        LastFileIsAnAsset       = m_LastFileIsAnAsset;
        return Pic;
    }

    //------------------------------------------------------------------

    public static Texture2D LoadTexture(string Name, bool Needed = false, bool MipMap = false, bool markNonReadable = true, bool Linear = false)
    {
        // Search order: the base path and the name as given, then each mod folder (relative names
        // only), then the asset bundle or Resources.
        Texture2D PicRetrieved = LoadTextureInPath(Name, MipMap, markNonReadable, Linear);   // Get direct picture ?
        if (PicRetrieved != null)
        {
            m_LastFileIsAnAsset     = false;
            return PicRetrieved;
        }

        if (m_ModPath != null && IsRelativePath(Name))
        {
            CModPath        ModPath     = (CModPath)m_ModPath.m_First;
            while (ModPath != null)
            {
                PicRetrieved = LoadTextureInPath(ModPath.m_Path + Name, MipMap, markNonReadable, Linear);
                if (PicRetrieved != null)
                {
                    m_LastFileIsAnAsset     = false;
                    return PicRetrieved;
                }

                ModPath         = (CModPath)ModPath.m_Next;
            }
        }

        // Bundle assets are named "Assets/<Name><ext>" and tried in m_TextureExtension order, and
        // a null m_AssetBundle finds nothing. Resources lookups use the name without extension.
        if (m_UsingAssetBundle)
        {
            int         Nb  = m_TextureExtension.Length;
            string      AssetName   = AddAssetPath(Name);
            if (m_AssetBundle != null)
            {
                for (int i = 0; i < Nb; i++)
                    if ((PicRetrieved = m_AssetBundle.LoadAsset<Texture2D>(AssetName + m_TextureExtension[i])) != null)
                        break;
            }
        }
        else
            PicRetrieved = Resources.Load(Name) as Texture2D;

        // With Needed, a miss returns Unity's shared white texture and clears the flag. Without
        // Needed, the result is null and m_LastFileIsAnAsset is set to true.
        if (Needed && PicRetrieved == null)
        {
            Debug.LogWarningFormat("Warning: Can't find texture '{0}'\n", Name);
            m_LastFileIsAnAsset   = false;
            return Texture2D.whiteTexture;
        }

        m_LastFileIsAnAsset   = true;
        return PicRetrieved;
    }

    //------------------------------------------------------------------
    //  NOTE : The File existence is NOT checked
    //------------------------------------------------------------------

    public static string GetModName(string FileName)
    {
        // "Data/Units.txt" gives "Data/Units_Mod.txt" and "Readme" gives "Readme_Mod". A dot
        // inside a folder name isn't an extension, so "v1.2/file" gives "v1.2/file_Mod".
        string  Ext         = GetExt(FileName);
        string  Without     = Ext.Length > 0 ? FileName.Substring(0, FileName.Length - Ext.Length) : FileName;

        return Without +  "_Mod" + Ext;
    }

    //------------------------------------------------------------------
    ///< Load an asset bundle for next file open
    //------------------------------------------------------------------

    public static void SetBundle(AssetBundle AssetBundle, bool LoadAssetDirectlyInsteadOfBundle)
    {
        // Later calls to GetTextAsset and LoadTexture take their assets from this bundle instead
        // of from Resources.
        m_UsingAssetBundle                          = true;
        m_AssetBundle                               = AssetBundle;
        m_LoadAssetDirectlyInsteadOfBundle          = LoadAssetDirectlyInsteadOfBundle;
    }
    //------------------------------------------------------------------
    ///< Stop using an asset bundle for next file open
    //------------------------------------------------------------------

    public static void ClearBundle()
    {
        // Only the reference is dropped: the bundle stays loaded, and
        // m_LoadAssetDirectlyInsteadOfBundle keeps its value.
        m_UsingAssetBundle          = false;
        m_AssetBundle               = null;
    }


    //------------------------------------------------------------------
    ///< Load an asset bundle for next file open
    //------------------------------------------------------------------

    public static AssetBundle LoadBundle(string Name, bool Needed = true)
    {
        // The bundle is looked up by its lowercased name under "AssetBundles/" relative to the
        // working directory, then one folder up; Exist is called without the base path.
        string  AssetPath       = "AssetBundles/" + Name.ToLowerInvariant();
        bool    FileExist       = Exist(AssetPath, false);
        if (!FileExist)
        {
            string      AssetPath2      = "../" + AssetPath;
            FileExist                   = Exist(AssetPath2, false);
            if (FileExist)
                AssetPath               = AssetPath2;
        }

        if (!FileExist)
        {
            // Needed only controls the error log; a missing bundle gives null either way.
            if (Needed)
                Debug.LogErrorFormat("Error: couldn't find the bundle '{0}' !\n", AssetPath);

            return null;
        }

        AssetBundle     Bundle          = AssetBundle.LoadFromFile(AssetPath);
        if (Bundle == null)
            Debug.LogErrorFormat("Error: could find the bundle '{0}' but couldn't load it ?!?\n", AssetPath);

        return Bundle;
    }


    //------------------------------------------------------------------
    //  NOTE :  Get the file informations from the true direct path
    //             The full name must be the full direct path (Conversion must be done outside this function)
    //------------------------------------------------------------------

    ///<summary>Get the FileInfo of a file without having to open it, null if the file doesn't exist
    ///</summary>
    public static FileInfo NewFileInfo(string Name)
    {
        // Name is used as given, so callers apply AddPath or a mod prefix first. An exception from
        // the FileInfo constructor is logged and gives null, as a missing file does.
        if (!File.Exists(Name))
            return null;

        try
        {
            return new FileInfo(Name);
        }
        catch (Exception e)
        {
            Debug.LogWarningFormat("Warning: Couldn't get FileInfo for {0} (=> {1})", Name, e);
            return null;
        }
    }

    //------------------------------------------------------------------
    //  NOTE : Close the file when the object is collected
    //------------------------------------------------------------------

    ~CTooFile()
    {
        // Releases the reader, writer and stream if the owner never called Close. Close can
        // therefore run twice, and its null checks make the second call do nothing.
        Close();
    }

    //------------------------------------------------------------------
    //  NOTE : Close the binary file if not null
    //------------------------------------------------------------------

    public virtual void Close()
    {
        // Order: writer, then reader, then the stream. Each field is set to null, so later calls,
        // including the finalizer's, skip it.
        if (m_BinWriter != null)
        {
            m_BinWriter.Flush();
            m_BinWriter.Close();

            m_BinWriter     = null;
        }
        
        if (m_BinReader != null)
        {
            m_BinReader.Close();
            m_BinReader     = null;
        }

        if (m_Hd != null)
        {
            m_Hd.Close();
            m_Hd        = null;
        }
    }

    //------------------------------------------------------------------
    //  NOTE : Flush the file
    //------------------------------------------------------------------

    public virtual void Flush()
    {
        // Errors are logged, not thrown. Without a binary writer this does nothing.
        try
        {
            if (m_BinWriter != null)
                m_BinWriter.Flush();
        }
        catch (Exception e)
        {
            Debug.LogWarningFormat("Warning: couldn't flush the file => {0}\n", e.ToString());
        }
    }
    
    //------------------------------------------------------------------
    //  RETURNS : The file info opened, null if not opened
    //------------------------------------------------------------------

    public static CTooFile Open(string Name, FileAccess Fa = FileAccess.Read, bool Modding = true)
    {
        // Binary open with the search order of Open; Modding false skips the mod folders.
        return Open(Name, false, Fa, Modding);
    }

    public static CTooTextFile OpenText(string Name, FileAccess Access = FileAccess.Read)
    {
        // The result is null when nothing is found, and also when the object found isn't a
        // CTooTextFile.
        return Open(Name, true, Access) as CTooTextFile;
    }

    //--------------------------------------------------------
    //   RETURN : The base path to write games stuff
    //--------------------------------------------------------
    public static string GetBasePath()
    {
        // The trailing slash lets AddPath append relative names directly.
        return Application.persistentDataPath + '/';
    }

    //--------------------------------------------------------
    //  PURPOSE : Get the numerated name of a file
    //                e.g. Name XXXX => XXXX001
    //--------------------------------------------------------

    public static string GetNumeratedName(string Name, int MaxNum = 9999)
    {
        // The name is split at its last dot, so "Shots/Screen.png" tries
        // "<base>/Shots/Screen001.png", then "Screen002.png", and so on.
        string      Ext     = string.Empty;
        int         Point   = Name.LastIndexOf(".");
        if (Point >= 0)
        {
            Ext             = Name.Substring(Point);
            Name            = Name.Substring(0, Point);
        }

        // try to find the first numerated name that does not exist yet
        string      BaseName    = AddPath(Name);
        for (int Num = 1; Num <= MaxNum; ++Num)
        {
            // D3 pads the number to three digits; from 1000 on it simply grows, as in
            // Screen1000.png.
            string  TestName    = BaseName + Num.ToString("D3") + Ext;
            if ( false == Exist(TestName, false) )
                return TestName;
        }

        // When every number up to MaxNum is taken, the base name is returned with no number and no
        // extension.
        return BaseName;
    }

    //--------------------------------------------------------
    //  NOTE : Try to find a file, if exist return its new name
    //--------------------------------------------------------

    static public string FindModdedFile(string Name)
    {
        // Returns the first path that exists: under the base path, then Name as given, then in
        // each mod folder in chain order. The result is null when none exists.
        if (CTooFile.IsRelativePath(Name))
        {
            string NewName      = AddPath(Name);
            if (Exist(NewName, true))
                return NewName;
        }

        if (Exist(Name, true))
            return Name;

        if (IsRelativePath(Name) && m_ModPath != null)
        {
            CModPath        ModPath     = (CModPath)m_ModPath.m_First;
            while (ModPath != null)
            {
                string      NewName     = ModPath.m_Path + Name;
                if (Exist(NewName, true))
                    return NewName;

                ModPath         = (CModPath)ModPath.m_Next;
            }
        }

        return null;
    }

    //--------------------------------------------------------
    //   INFO : Open a file and return its desciptor
    //              Checks the base path first, then the direct path, then the mod paths
    //              Falls back to the content files (Resources or asset bundle)
    //--------------------------------------------------------

    public static CTooFile Open(string Name, bool TextMode, FileAccess Access, bool Modding = true, FileShare Share =  FileShare.Read)
    {
        CTooFile    Fp;
        bool        MaybeRelativePath   = IsRelativePath(Name);

        // Reset before the search so a failed lookup leaves it false.
        m_OpenFromOutside = false;
        m_FileInfo = MaybeRelativePath ? NewFileInfo(AddPath(Name)) : null;
        if (m_FileInfo == null || m_FileInfo.Exists == false)                       // Check in the basepath first and else in the common path
        {
            m_FileInfo = NewFileInfo(Name);
            if (m_FileInfo == null || m_FileInfo.Exists == false)
            {
                // Mod folders are searched only for relative names with Modding set. The loop ends
                // with m_FileInfo null when no mod has the file.
                if (MaybeRelativePath && Modding && m_ModPath != null)      // Is the mod path used ?
                {
                    CModPath    ModPath     = (CModPath)m_ModPath.m_First;
                    while (ModPath != null)
                    {
                        m_FileInfo  = NewFileInfo(ModPath.m_Path + Name);
                        if (m_FileInfo != null && m_FileInfo.Exists)
                            break;

                        ModPath     = (CModPath)ModPath.m_Next;
                    }
                }
            }
        }

        if (m_FileInfo != null && m_FileInfo.Exists)
        {
            Fp                  = null;
            // Recorded before the open, so it names the file even if the open throws.
            m_LastFileDirectPath        = m_FileInfo.FullName;
            try
            {
                // Share defaults to Read, so other readers can open the file while this handle
                // holds it.
                FileStream      StreamFile      = m_FileInfo.Open(FileMode.Open, Access, Share);

                if (TextMode)
                {
                    CTooTextFile    TFp     = new CTooTextFile();
                    // Read and ReadWrite get a reader, Write and ReadWrite get a writer. Both wrap
                    // the same stream and share its position.
                    if (Access == FileAccess.ReadWrite || Access == FileAccess.Read)
                        TFp.m_TextReader = new StreamReader(StreamFile);

                    if (Access == FileAccess.ReadWrite || Access == FileAccess.Write)
                        TFp.m_TextWriter = new StreamWriter(StreamFile);

                    Fp  = TFp;
                }
                else
                {
                    Fp  = new CTooFile();
                    if (Access == FileAccess.ReadWrite || Access == FileAccess.Read)
                        Fp.m_BinReader = new BinaryReader(StreamFile);

                    if (Access == FileAccess.ReadWrite || Access == FileAccess.Write)
                        Fp.m_BinWriter = new BinaryWriter(StreamFile);
                }

                // m_Hd is set in both modes so GetSize, Seek and Close work on the stream itself.
                Fp.m_Hd                         = StreamFile;
                m_LastFileLastWriteTime  = Fp.m_LastWriteTime           = m_FileInfo.LastWriteTime;
            }
            catch(IOException Ex)
            {
                Debug.Log(Ex);
                Fp                              = null;
            }
            catch(Exception Ex)
            {
                Debug.Log(Ex);

                Fp                              = null;
            }

            // A failed open still reports a write time (the current time) and sets
            // m_OpenFromOutside, so only the null return shows the failure.
            if (Fp == null)
                m_LastFileLastWriteTime = System.DateTime.Now;

            m_OpenFromOutside           = true;
            return Fp;
        }
        else
        {
            // CHECK FOR CONTENT FILE

            if (!CGameSys.m_OnAnotherThread && CToo.GetChar(Name, 1) != ':')
            {
                // The asset fallback runs only on the main thread and never for drive-letter
                // paths. The reader wraps the asset's text or bytes in memory, m_Hd stays null,
                // and m_Size keeps the length so GetSize still works.
                TextAsset       TxtContent      = GetTextAsset(Name, TextMode);
                if (TxtContent != null)
                {
                    CTooFile        Content     = TextMode ? new CTooTextFile() : new CTooFile();
                    if (TextMode)
                    {
                        Content.m_Size                             = TxtContent.text.Length;
                        (Content as CTooTextFile).m_TextReader   = new StringReader(TxtContent.text);
                    }
                    else
                    {
                        Content.m_Size                              = TxtContent.bytes.Length;
                        Content.m_BinReader                         = new BinaryReader(new MemoryStream(TxtContent.bytes));
                    }

                    // The reader already holds the data, so the asset is unloaded at once; unlike
                    // ReadAllFile, this ignores m_ForceDirectLoading.
                    Resources.UnloadAsset(TxtContent);

                    return Content;
                }
            }
        }

        return null;
    }

    public static string AddAssetPath(string Name)
    {
        // Bundle asset names are project-relative: "Data/Units.txt" becomes
        // "Assets/Data/Units.txt".
        return  "Assets/" + Name;
    }

    //--------------------------------------------------------
    //  RETURN : The text asset or null
    //--------------------------------------------------------

    public static TextAsset GetTextAsset(string Name, bool TextMode)
    {
        // In bundle mode "Data/Units" becomes "Assets/Data/Units.txt", and m_LastFileDirectPath
        // gets that name. With no bundle loaded, the result is null.
        if (m_UsingAssetBundle)
        {
            Name    = AddAssetPath(Name);
            if (!CToo.EndsWithCase(Name, ".txt"))
                Name    += ".txt";
            TextAsset       Txt     = null;
            if (m_AssetBundle != null)
                Txt     = m_AssetBundle.LoadAsset<TextAsset>(Name);

            m_LastFileDirectPath    = Name;
            return Txt;
        }

        // Resources names carry no extension, so a trailing ".txt" in any case is cut:
        // "Data/Units.txt" loads "Data/Units".
        m_LastFileDirectPath    = null;
        if (Name.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
            Name    = Name.Substring(0, Name.Length - 4);

        return Resources.Load(Name, typeof(TextAsset)) as TextAsset;
    }
    
    //--------------------------------------------------------
    //  INFO : Clear bad character for filename
    //--------------------------------------------------------
    public static string CleanFilename(string Name)
    {
        // Drops every character the platform forbids in file names. '/' is one of them, so the
        // result is a single name and never a path.
        return CToo.RemoveChars(Name, Path.GetInvalidFileNameChars());
    }

    //--------------------------------------------------------
    //  INFO : Retourne la liste des fichiers correspondants au motif demand?
    //--------------------------------------------------------

    public static string[] FindFilesDirect(string Path, string Mask = "*.*", bool AddBasePath = true, bool Recursive = false, bool RemovePathFromNames = false)
    {
        // Any exception, such as a missing folder, gives the shared empty array instead of null.
        try
        {
            Path                        = AddPath(Path, AddBasePath);
            string[]    FilesFound      = Directory.GetFiles(Path, Mask, Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

            if (RemovePathFromNames)
            {
                // Cuts the searched folder and its separator: a search of "/d/Data" returns
                // "/d/Data/a.txt", which is kept as "a.txt". With Recursive, subfolders stay in
                // the name, as in "sub/a.txt" with the platform's separator.
                int         UselessPath     = Path.Length;
                if (CToo.GetChar(Path, Path.Length - 1) != '/')
                    UselessPath++;;

                for (int i = 0; i < FilesFound.Length; i++)
                    FilesFound[i]       = FilesFound[i].Substring(UselessPath);
            }

            return FilesFound;
        }
        catch (Exception)
        {
            return m_NoFileFound;
        }
    }

    //--------------------------------------------------------
    //  INFO : Retourne la liste des fichiers correspondants au motif demand?
    //--------------------------------------------------------

    public static string[] FindFiles(string Path, string Mask = "*.*", bool AddBasePath = true, bool Recursive = false, string[] BaseFiles = null)
    {
        // A name starting with '/' or a drive letter turns off the base path, and with it the mod
        // folders, so only that folder is searched.
        if (CToo.GetChar(Path, 0) == '/' || CToo.GetChar(Path, 1) == ':')       // Force using a system path
            AddBasePath                 = false;

        // **** START : Initialize all the CModPath array ****

        bool            UsingOtherPath      = false;
        // With the base path on, results come back relative to the searched folder, so the same
        // file in several folders has the same name and can be merged.
        bool            FirstSearchPath     = AddBasePath;
        if (AddBasePath && m_ModPath != null)
        {
            CModPath   ModPath     = (CModPath)m_ModPath.m_First;
            while (ModPath != null)
            {
                // Each mod's results are parked on its CModPath together with a lowercase copy and
                // a duplicate flag array. They feed the merge below and are cleared at the end.
                ModPath.m_FileFound         = FindFilesDirect(ModPath.m_Path + Path, Mask, AddBasePath, Recursive, FirstSearchPath);
                if (ModPath.m_FileFound != null && ModPath.m_FileFound.Length > 0)
                {
                    ModPath.m_FileFoundLowerCase                = CToo.GetLowerCase(ModPath.m_FileFound);
                    ModPath.m_FileDuplicate                     = new bool[ModPath.m_FileFound.Length];
                    UsingOtherPath                              = true;
                }

                ModPath     = (CModPath)ModPath.m_Next;
            }
        }

        string[]    FilesFound  = FindFilesDirect(Path, Mask, AddBasePath, Recursive, FirstSearchPath);

        // Quick check : we can have the answer with no other processing
        if (BaseFiles == null && UsingOtherPath == false)
            return FilesFound;

        // **** START : Ok, we didn't have this answer, then let's check each file/path in a dico ****

        if (m_FoundFileHash == null)
            m_FoundFileHash                          = new HashSet<string>();

        // The lowercase copies make the merge case-insensitive, while the output keeps each file's
        // own spelling.
        string[]    FilesFoundLowerCase             = FilesFound != null ? CToo.GetLowerCase(FilesFound) : null;
        bool[]      FilesFoundDuplicate             = FilesFound != null ? new bool[FilesFound.Length] : null;

        // BaseFiles go to the set lowercased; the output keeps their own case (case-sensitive file systems).
        if (BaseFiles != null)
            for (int i = 0; i < BaseFiles.Length; i++)
                m_FoundFileHash.Add(BaseFiles[i].ToLowerInvariant());

        int     DuplicateCount      = 0;
        int     FullFileList        = BaseFiles != null ? BaseFiles.Length : 0;
        // Without BaseFiles, every name from the base folder is added to the set and none is
        // marked. With BaseFiles, they are checked against those first.
        if (FilesFoundLowerCase != null && FilesFoundLowerCase.Length > 0)
        {
            if (BaseFiles != null)
                DuplicateCount      += MarkDuplicate(FilesFoundLowerCase, m_FoundFileHash, FilesFoundDuplicate);
            else
                for (int i = 0; i < FilesFoundLowerCase.Length; i++)
                    m_FoundFileHash.Add(FilesFoundLowerCase[i]);

            FullFileList    += FilesFoundLowerCase.Length;
        }

        // Mods are merged in chain order, so a name keeps the spelling of its first occurrence:
        // BaseFiles, then the base folder, then the mods. Example: base [a.txt, b.txt] and one mod
        // [B.txt, c.txt]; B.txt is marked, and 4 names minus 1 duplicate give [a.txt, b.txt,
        // c.txt].
        if (AddBasePath && m_ModPath != null)
        {
            for (CModPath ModPath = (CModPath)m_ModPath.m_First; ModPath != null; ModPath = (CModPath)ModPath.m_Next)
            {
                if (ModPath.m_FileFoundLowerCase == null)
                    continue;

                DuplicateCount      += MarkDuplicate(ModPath.m_FileFoundLowerCase, m_FoundFileHash, ModPath.m_FileDuplicate);
                FullFileList        += ModPath.m_FileFoundLowerCase.Length;
            }
        }

        // **** END : Ok, we didn't have this answer, then let's check each file/path in a dico ****

        // ------------------------------------
        // Copy the string from the 2 list to a 3rd one
        //      and keep only 1 sample of each string (by removing dupplicated ones from the backup list)
        // ------------------------------------

        string[]        FinalFileFound       = new string[FullFileList - DuplicateCount];

        int             Pt          = BaseFiles != null ? BaseFiles.Length : 0;
        if (BaseFiles != null)
            CArray.CopyFrom(FinalFileFound, BaseFiles, 0);

        if (FilesFound != null && FilesFound.Length > 0)
            Pt      = CopyFileList(FinalFileFound, Pt, FilesFound, FilesFoundDuplicate);
        
        if (AddBasePath && m_ModPath != null)
        {
            for (CModPath ModPath = (CModPath)m_ModPath.m_First; ModPath != null; ModPath = (CModPath)ModPath.m_Next)
            {
                if (ModPath.m_FileFound != null)
                    Pt      = CopyFileList(FinalFileFound, Pt, ModPath.m_FileFound, ModPath.m_FileDuplicate);
            }
        }

        // Every name counted in FullFileList is either copied or counted as a duplicate, so Pt
        // must land exactly on the end.
        CAssert.Check(Pt == FinalFileFound.Length, string.Empty);

        // ------------------------------------

        // **** START : Free all fields that were not necessary (lower case are not taken into count since they are not filled when the list is null/empty) ****

        if (AddBasePath && m_ModPath != null)
        {
            CModPath   ModPath     = (CModPath)m_ModPath.m_First;
            while (ModPath != null)
            {
                // The parked arrays are released so they don't outlive this call.
                ModPath.m_FileFound         = ModPath.m_FileFoundLowerCase = null;
                ModPath.m_FileDuplicate     = null;

                ModPath     = (CModPath)ModPath.m_Next;
            }
        }

        // **** END : Free all fields that were not necessary ****

        m_FoundFileHash.Clear();
        return FinalFileFound;
    }

    /// <summary>
    /// Marks each name already in the set and adds the others, so repeats inside one list are
    /// caught too; returns the number marked. The set checked is m_FoundFileHash and the set filled
    /// is RemoveFiles, and every call here passes the same object as both.
    /// </summary>
    private static int      MarkDuplicate(string[] FileFoundLowerCase, HashSet<string> RemoveFiles, bool[] FileDuplicate)      // FileFoundLowerCase is the Master list
    {
        int     DuplicateCount  = 0;
        for (int i = 0; i < FileFoundLowerCase.Length; i++)
        {
            if (m_FoundFileHash.Contains(FileFoundLowerCase[i]))
            {
                FileDuplicate[i]    = true;
                DuplicateCount++;
            }
            else
                RemoveFiles.Add(FileFoundLowerCase[i]);
        }

        return DuplicateCount;
    }

    /// <summary>
    /// Appends the unmarked names starting at Index and returns the next free index.
    /// </summary>
    private static int      CopyFileList(string[] FinalFileFound, int Index, string[] FileFound, bool[] FileDuplicate)
    {
        for (int i = 0; i < FileFound.Length; i++)
            if (FileDuplicate[i] == false)
                FinalFileFound[Index++]     = FileFound[i];

        return Index;
    }

    //--------------------------------------------------------
    //  INFO : Retourne la liste des dossiers correspondants au motif demand?
    //--------------------------------------------------------

    public static string[] FindFolders(string Path, string Mask = "*.*", bool AddBasePath = true)
    {
        // Unlike FindFilesDirect, an error gives null here. Returned paths begin with the searched
        // folder.
        try
        {
            Path                        = AddPath(Path, AddBasePath);
            return Directory.GetDirectories(Path, Mask);
        }
        catch (Exception)
        {
            return null;
        }
    }

    //--------------------------------------------------------
    //  INFO : Create a single or a nested folder.
    //--------------------------------------------------------
    public static DirectoryInfo CreateDir(string Name)
    {
        // Creates every missing folder along the way; a folder that already exists is not an
        // error.
        return Directory.CreateDirectory(Name);
    }

    //--------------------------------------------------------
    //   INFO : Create a file and returns its descriptor
    //               Without checking if the variable "m_Basepath" is active (!!! You have to do it yourself !!!) (using prior the "AddPath" function)
    //--------------------------------------------------------

    public static CTooFile Create(string Name)
    {
        return Create(Name, false, FileAccess.Write);
    }
    //--------------------------------------------------------
    //   INFO : Create a text file and returns its descriptor
    //--------------------------------------------------------

    public static CTooTextFile CreateText(string Name, bool AddBasePath = true)
    {
        Name    = AddPath(Name, AddBasePath);
        return Create(Name, true, FileAccess.Write) as CTooTextFile;
    }

    //--------------------------------------------------------
    //  NOTE : Create a file, or a memory file if MemoryFileSize > 0
    //--------------------------------------------------------

    public static CTooFile Create(string Name, bool TextMode, FileAccess Access = FileAccess.Write, int MemoryFileSize = 0, int BufferSize = -1)
    {
        // MemoryFileSize > 0 makes an in-memory file with that initial capacity, and Name is
        // ignored. Otherwise the file is created or truncated. Failures are logged and give null.
        CTooFile    Fp          = null;
        try
        {
            Stream          StreamFile      = (MemoryFileSize > 0) ? (Stream) new MemoryStream(MemoryFileSize) : ((BufferSize >= 0) ? new FileStream(Name, FileMode.Create, Access, FileShare.Read, BufferSize) : new FileStream(Name, FileMode.Create, Access, FileShare.Read));
            if (TextMode == true)
            {
                CTooTextFile    TFp     = new CTooTextFile();
                // Text files are written as UTF-8 through the StreamWriter.
                TFp.m_TextWriter        = new StreamWriter(StreamFile, System.Text.Encoding.UTF8);
                Fp                  = TFp;
            }
            else
            {
                Fp                  = new CTooFile();
                Fp.m_BinWriter      = new BinaryWriter(StreamFile);
            }

            Fp.m_Hd                 = StreamFile;
        }
        catch (IOException Ex)
        {
            Debug.LogWarning(Ex);
            Fp                      = null;
        }
        catch (Exception Ex)
        {
            Debug.LogWarning(Ex);
            Fp                      = null;
        }
        return Fp;
    }

    //--------------------------------------------------------
    //  INFO : Compress file
    //--------------------------------------------------------

    public static void  CompressFile(string FileName, bool AddBasePath = true)
    {
        // Writes "<name>.gz" next to the source. The source path is already resolved, so the inner
        // call passes false.
        FileName            = AddPath(FileName, AddBasePath);
        CTooFile    Out     = Create(FileName + ".gz");
        CompressFile(FileName, Out, false);
    }

    //--------------------------------------------------------
    //  INFO : Compress file
    //--------------------------------------------------------

    public static byte[]  CompressFileToMemory(string FileName, bool AddBasePath = true, int MinSizeInKB = 1 * 1024)
    {
        // MinSizeInKB only sets the starting capacity of the memory stream, 1 MB by default, and
        // the stream grows as needed. The ".gz" name is unused for a memory file.
        FileName            = AddPath(FileName, AddBasePath);
        CTooFile        Out;
        Out     = Create(FileName + ".gz",
            TextMode: false,
            Access: FileAccess.Write,
            MemoryFileSize: 1024 * MinSizeInKB);
        CompressFile(FileName, Out, false);
        
        // Closing the GZipStream also closed the memory stream, but MemoryStream.ToArray still
        // returns its bytes afterwards.
        byte[]      Data        = (Out.m_Hd as MemoryStream).ToArray();
        Out.Close();
        
        return Data;
    }

    //--------------------------------------------------------
    //  INFO : Compress file
    //--------------------------------------------------------

    public static void CompressFile(string FileName, CTooFile Out, bool AddBasePath = true)
    {
        FileName                            = AddPath(FileName, AddBasePath);

        // The source is opened with FileShare.ReadWrite, so a file that another handle still has
        // open for writing can be compressed.
        FileStream      From                = File.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        long            SizeIn              = From.Length;
        long            SizeOut             = 0;

        // Disposing the GZipStream writes the gzip trailer and closes Out's stream, so Out can't
        // be written to afterwards.
        using (GZipStream to = new GZipStream(Out.m_Hd, CompressionMode.Compress))
        {
            CTooFileHelper.MyCopyTo(From, to, -1);
            SizeOut = Out.GetSize();
        }
        
        From.Close();

        // Sizes are rounded to the nearest KB: 1536 bytes gives 2, 1535 gives 1.
        Debug.LogFormat("Compressed {0} from {1}KB to {2}KB", FileName, (SizeIn + 512) / 1024, (SizeOut + 512) / 1024);
    }

    //--------------------------------------------------------
    //  INFO : Compress data
    //--------------------------------------------------------

    public static byte[] CompressData(byte[] Data)
    {
        using (MemoryStream outStream = new MemoryStream())
        {
            using (GZipStream zipStream = new GZipStream(outStream, CompressionMode.Compress))
            { 
                zipStream.Write(Data, 0, Data.Length);
                // Closing the zip stream before ToArray writes out the compressed tail; reading
                // outStream earlier would give a cut-off gzip.
                zipStream.Close();
                return outStream.ToArray();
            }
        }
    }

    //--------------------------------------------------------
    //  NOTE : Add the basepath if the name is a relative path
    //--------------------------------------------------------
    public static string AddPath(string Name, bool FromBasePath = true)
    {
        // Only relative names get the persistent data folder: "Saves/a.sav" becomes
        // "<persistent>/Saves/a.sav", while "/tmp/a" and "C:/a" pass through unchanged.
        if (FromBasePath && IsRelativePath(Name))
            return GetBasePath() + Name;
        
        return Name;
    }

    //------------------------------------------------------------------

    public static bool Exist(string Name, bool FromBasePath = true)
    {
        return File.Exists(AddPath(Name, FromBasePath));
    }
    //------------------------------------------------------------------

    public static void Delete(string Name)
    {
        // Errors are logged and not thrown; File.Delete doesn't treat a missing file as an error.
        try
        {
            File.Delete(Name);
        }
        catch (Exception e)
        {
            Debug.LogWarningFormat("Info: Couldn't delete file '{0}' => {1}", Name, e);
        }
    }
    //------------------------------------------------------------------

    public static void DeleteDirectory(string Path, bool Recursive)
    {
        try
        {
            Directory.Delete(Path, Recursive);
        }
        catch (Exception e)
        {
            Debug.LogWarningFormat("Info: Couldn't delete directory '{0}' => {1}", Path, e);
        }
    }

    //------------------------------------------------------------------

    public static DateTime GetLastWriteTime(string Name)
    {
        // A missing file gives DateTime(0), which is DateTime.MinValue, so it compares as older
        // than any real file.
        FileInfo    Fi      = new FileInfo(AddPath(Name));
        if (!Fi.Exists)
            return new DateTime(0);

        return Fi.LastWriteTime;
    }
    
    public static string GetModifiedTime(string Name)
    {
        FileInfo    Fi      = new FileInfo(AddPath(Name));
        if (!Fi.Exists)
            return null;

        // Formatted with the current culture; null when the file is missing.
        return Fi.LastWriteTime.ToString();
    }

    //------------------------------------------------------------------
    //  NOTE : Standardize the separator to '/'
    //------------------------------------------------------------------
    public static string            Standardize(string Name)
    {
        return Name.Replace('\\', '/');
    }

    //------------------------------------------------------------------
    //   INFO : Retourne l'extension du fichier avec le point en tete
    //   Note : retourne vide si pas de point ou si le dernier point est dans un dossier
    //------------------------------------------------------------------

    public static string            GetExt(string Name)
    {
        // The dot is found before standardizing, and replacing '\\' by '/' keeps every index, so
        // Pt stays valid. "a/b.txt" gives ".txt", and "dir.v2/file" gives an empty string because
        // the last slash comes after the dot.
        int     Pt        = Name.LastIndexOf(".");
        if (Pt == -1)
            return string.Empty;

        Name        = Standardize(Name);
        int     Pt_Div    = Name.LastIndexOf("/");         // A point int the last directory is consider NOT an extension

        if (Pt_Div > Pt)
            return string.Empty;

        return Name.Substring(Pt);
    }

    //------------------------------------------------------------------
    //   INFO : Replace or add the extension of a file name
    //------------------------------------------------------------------
    public static string            PutExt(string Name, string Ext)
    {
        Name        = Standardize(Name);

        // Already ending with Ext, the name is returned unchanged. For example, PutExt("a.jpg",
        // ".png") gives "a.png", and "a" gives "a.png". An empty Ext strips the extension.
        // .NET 5+ finds an empty Ext at Name.Length (Unity's runtime at Length - 1), so it is skipped.
        int     Pt          = Name.LastIndexOf(Ext);
        if (Ext.Length > 0 && Pt >= 0 && Pt == Name.Length - Ext.Length)
            return Name;

        Pt          = Name.LastIndexOf(".");
        if (Pt == -1)
            return Name + Ext;
        
        int     Pt_Div      = Name.LastIndexOf("/");         // A point int the last directory is consider NOT an extension
        if (Pt_Div > Pt)
            return Name + Ext;

        return Name.Substring(0, Pt) + Ext;
    }

    //------------------------------------------------------------------

    public static string PutName(string Path, string Name)
    {
        // Keeps everything up to and including the last slash: ("a/b/c.txt", "d.png") gives
        // "a/b/d.png". Without a slash, Name is appended to the whole Path.
        Path        = Standardize(Path);

        int     Pt          = Path.LastIndexOf("/");
        if (Pt == -1)
            return Path + Name;

        return Path.Substring(0, Pt + 1) + Name;
    }

    //------------------------------------------------------------------

    public static string GetName(string Name)
    {
        // "a/b/c.txt" gives "c.txt". A trailing slash steps back one piece but keeps that slash,
        // so "a/b/" gives "b/". A lone "/" gives an empty string.
        Name        = Standardize(Name);
        int     Pt          = Name.LastIndexOf("/");
        if (Pt == -1)
            return Name;
        if (Pt == Name.Length - 1 && Pt > 0)        // Ends with a slash ? get the previous piece of name
            Pt      = Name.LastIndexOf("/", Pt - 1);

        return Name.Substring(Pt + 1);
    }

    //-------------------------------------------------------------------------------

    public static string PreparePath(string Path)
    {
        // "a\\b" gives "a/b/"; null or empty input is returned as it is.
        if (!string.IsNullOrEmpty(Path))
        {
            Path        = Path.Replace('\\', '/');
            if (!CToo.EndsWith(Path, "/"))
                Path    += '/';
        }

        return Path;
    }

    //-------------------------------------------------------------------------------
    //  NOTE : Rename a file
    //-------------------------------------------------------------------------------

    public static void Rename(string From, string To)
    {
        // Nothing happens when From is missing. An existing To is first moved to "To.ToDelete" and
        // deleted, after clearing any stale file of that name. Errors at each step are logged and
        // the next step still runs, so this method never throws.
        if (From == To)
            return;

        if (File.Exists(From))
        {
            if (File.Exists(To))
            {
                string      BackupName      = To + ".ToDelete";

                if (File.Exists(BackupName))
                {
                    try
                    {
                        File.Delete(BackupName);
                    }
                    catch (Exception Ex)
                    {
                        Debug.LogWarningFormat("Couldn't delete {0} ; Error = '{1}'", BackupName, Ex);
                    }
                }

                try
                {
                    File.Move(To, BackupName);
                }
                catch (Exception Ex)
                {
                    Debug.LogWarningFormat("Couldn't rename {0} to {1} ; Error = '{2}'", To, BackupName, Ex);
                }

                try
                {
                    File.Delete(BackupName);
                }
                catch (Exception Ex)
                {
                    Debug.LogWarningFormat("Couldn't delete {0} ; Error = '{1}'", BackupName, Ex);
                }
            }

            try
            {
                File.Move(From, To);
            }
            catch (Exception Ex)
            {
                Debug.LogWarningFormat("Couldn't rename {0} to {1} ; Error = '{2}'", From, To, Ex);
            }
        }
    }

    //--------------------------------------------------------
    //  INFO : Rename a file to .bak if file exit
    //--------------------------------------------------------
    public static void Backup(string Name)
    {
        // Replaces the extension, so "Save.dat" becomes "Save.bak"; Rename overwrites any older
        // .bak.
        Name    = AddPath(Name);
        Rename(Name, PutExt(Name, ".bak"));
    }

    //------------------------------------------------------------------
    //   INFO : Read Nb bytes from the file into Dst
    //------------------------------------------------------------------

    public int                      Read(byte[] Dst, int Nb)
    {
        // Asset-backed files (m_Hd null) are read byte by byte from m_BinReader and always report
        // Nb, and reading past their end throws. For a stream the result is what Stream.Read
        // returned, which can be fewer than Nb near the end.
        if (m_Hd == null)
        {
            for (int i = 0; i < Nb; i++)
                Dst[i]      = m_BinReader.ReadByte();

            return Nb;
        }

        CAssert.Check(m_Hd.CanRead, "Trying to read from unreadable file!");

        if (Nb == 0)
            return 0;

        return m_Hd.Read(Dst, 0, Nb);
    }

    //------------------------------------------------------------------

    public void                     Write(byte[] Src)
    {
        // Writes a 4-byte length through the binary writer, then the raw bytes straight to the
        // stream; ReadBytes() reads this layout back.
        WriteInt(Src.Length);
        m_Hd.Write(Src, 0, Src.Length);
    }
    //------------------------------------------------------------------

    public void                     Write(byte[] Src, int Nb)
    {
        // Raw bytes with no length prefix.
        CAssert.Check(m_Hd.CanWrite, "Trying to write to unwriteable file!");

        m_Hd.Write(Src, 0, Nb);
    }

    //------------------------------------------------------------------
    ///<summary>
    /// Read a byte array that was written with Write(), that is,
    /// read an int representing the number of bytes to read, then read
    /// the bytes themselves and return them.
    ///</summary>
    //------------------------------------------------------------------
    public byte[]                   ReadBytes()
    {
        return  ReadBytes(ReadInt());
    }

    //------------------------------------------------------------------
    ///<summary>
    ///  Returns an array of given size, filled with bytes read from
    ///  given file
    ///</summary>
    //------------------------------------------------------------------

    public byte[]                   ReadBytes(int Nb)
    {
        // Asset-backed files use BinaryReader.ReadBytes, which returns a shorter array at the end.
        // Stream files always get an array of Nb bytes.
        if (m_Hd == null)
            return m_BinReader.ReadBytes(Nb);

        CAssert.Check(m_Hd.CanRead, "Trying to read from unreadable file!");

        byte[]      A       = new byte[Nb];
        if (Nb != 0)
            m_Hd.Read(A, 0, Nb);

        return A;
    }

    //------------------------------------------------------------------

    public long                     Seek(long Off, SeekOrigin Mode = SeekOrigin.Begin)
    {
        // Works only for stream-backed files; m_Hd is null for asset content.
        return m_Hd.Seek(Off, Mode);
    }
    //------------------------------------------------------------------

    public long                     Tell()
    {
        return m_Hd.Position;
    }

    //------------------------------------------------------------------

    public static void Close(ref CTooFile Fp)
    {
        // Sets the caller's variable to null so it can't be used after closing.
        if (Fp != null)
            Fp.Close();

        Fp      = null;
    }

    //------------------------------------------------------------------

    public static void Close(ref CTooTextFile Fp)
    {
        if (Fp != null)
            Fp.Close();

        Fp      = null;
    }

    //------------------------------------------------------------------

    public long GetSize()
    {
        // m_Size is only reached for asset content.
        if (m_Hd != null)
            return m_Hd.Length;

        return m_Size;
    }

    //------------------------------------------------------------------

    public long GetPosition()
    {
        // Asset content reports the position of its memory reader; the result is 0 when neither
        // reader nor stream exists.
        if (m_Hd != null)
            return m_Hd.Position;

        if (m_BinReader != null)
            return m_BinReader.BaseStream.Position;

        return 0;
    }

    //------------------------------------------------------------------

    public void SetPosition(long Pos)
    {
        if (m_Hd != null)
            m_Hd.Position      = Pos;
        else if (m_BinReader != null)
            m_BinReader.BaseStream.Seek(Pos, SeekOrigin.Begin);
    }

    //------------------------------------------------------------------

    public static DateTime GetDate(string Name)
    {
        // Name is used as given, with no base path.
        return File.GetLastWriteTime(Name);
    }

    //------------------------------------------------------------------

    public DateTime GetDate()
    {
        return m_LastWriteTime;
    }

    //------------------------------------------------------------------

    byte[]          m_CheckContentBuffer;
    /// <summary>
    /// Upper bound checked against the key count read in GetAllContent.
    /// </summary>
    const int       es_MaxKey       = 4;                // #KEY of character max

    public bool IsContent()
    {
        // Reads the first 7 bytes and compares them with the ASCII tag "TooDCex". The bytes are
        // consumed either way, so reading the file from its start needs a new open, as GetContent
        // does. The buffer is reused for later checks on the same instance.
        if (m_CheckContentBuffer == null)
            m_CheckContentBuffer    = new byte[7];

        Read(m_CheckContentBuffer, m_CheckContentBuffer.Length);
        return (string.CompareOrdinal("TooDCex", System.Text.Encoding.ASCII.GetString(m_CheckContentBuffer)) == 0);
    }


    //------------------------------------------------------------------
    ///<summary>
    /// Get the entire content
    ///</summary>
    //------------------------------------------------------------------

    public byte[] GetAllContent()
    {
        // It is important ordered code

        int     NbKey       = ReadByte() - 10;
        // After the tag comes a byte holding the key count plus 10, then a byte that isn't used;
        // the rest is decoded in place.
        CAssert.Check(NbKey < es_MaxKey);

        byte    Unused      = ReadByte();
        // The starting key is CGameSys.m_KeyCrypt combined by XOR with a fixed constant.
        ulong   CryptKey1   = CGameSys.m_KeyCrypt ^ 4864669501481883154UL;

        // Everything from the current position to the end is payload. Seven extra zero bytes let a
        // last partial 8-byte block be processed like the others.
        int     SizeFile    = (int) (GetSize() - GetPosition());
        byte[]  Data        = new byte[SizeFile + 7]; // Add possible padding at the end
        Read(Data, SizeFile);

        int     Pt          = 0;
        // Example: 10 payload bytes give a 17-byte buffer and 2 blocks covering bytes 0 to 15;
        // byte 16 is padding.
        int     ListSize    = Data.Length / 8;
        for (int j = 0; j < ListSize; j++)
        {
            // Taken from the block before it is XORed, so it depends on the stored bytes. Since +
            // binds tighter than ^, each half is (b0+b1+b2)^b3, with the second half shifted left
            // by 8; each half stays below 1024, so the value is never negative.
            int     CryptKey2   = (Data[Pt] + Data[Pt + 1] + Data[Pt + 2] ^ Data[Pt + 3]) + ((Data[Pt + 4] + Data[Pt + 5] + Data[Pt + 6] ^ Data[Pt + 7]) << 8);

            for (int i = 0; i < 8; i++)
            {
                // Byte i of the 64-bit key, lowest byte first, is XORed into byte i of the block.
                byte    Key     = (byte) (CryptKey1 >> (i * 8));
                Data[Pt + i]    ^= Key;
            }

            // The key advances by the block value plus 77 times the block index; the ulong
            // addition wraps on overflow.
            CryptKey1               += (ulong) (CryptKey2 + j * 77);

            Pt                          += 8;
        }

        // Sync the data
        Array.Copy(Data, 4, Data, 0, Data.Length - 4);
        // Drops the first 4 decoded bytes and the 7 padding bytes: the 10-byte example keeps 17 -
        // 4 - 7 = 6 bytes.
        Array.Resize(ref Data, Data.Length - 4 - 7);

        return Data;
    }

    //------------------------------------------------------------------

    public static string GetContent(string Name, bool Signed = false)
    {
        // Opened with mod lookup, and a missing file gives null. A plain file is closed and read
        // again from its start as text through ReadAllFile, because IsContent consumed its first
        // bytes.
        CTooFile    Fp      = Open(Name, FileAccess.Read);
        m_IsContent         = false;

        if (Fp == null)
            return null;

        string      RE;

        m_IsContent       = Fp.IsContent();
        if (m_IsContent == false)
        {
            Fp.Close();
            Fp      = null;
            RE      = CTooFile.ReadAllFile(Name, true);
        }
        else
        {
            // Encoded content is refused in trial mode.
            if (CGameSys.m_Trial)
            {
                Fp.Close();
                return null;
            }

            // The decoded bytes are read as UTF-8 text.
            RE      = System.Text.Encoding.UTF8.GetString(Fp.GetAllContent());

            // With Signed set, the decoded text must end with CGameSys.m_TrialCheckCode or null is
            // returned.
            if (Signed && !CToo.EndsWith(RE, CGameSys.m_TrialCheckCode))
            {
                Fp.Close();
                return null;
            }
        }

        return RE;
    }

    //------------------------------------------------------------------

    public virtual double ReadDouble()
    {
        return m_BinReader.ReadDouble();
    }
    //------------------------------------------------------------------

    public virtual float ReadFloat()
    {
        return m_BinReader.ReadSingle();
    }
    //------------------------------------------------------------------

    public virtual short ReadShort()
    {
        return m_BinReader.ReadInt16();
    }
    //------------------------------------------------------------------

    public virtual ushort ReadUShort()
    {
        return m_BinReader.ReadUInt16();
    }
    //------------------------------------------------------------------

    public virtual int ReadInt()
    {
        return m_BinReader.ReadInt32();
    }
    //------------------------------------------------------------------

    public virtual uint ReadUInt()
    {
        return m_BinReader.ReadUInt32();
    }
    //------------------------------------------------------------------

    public virtual bool ReadBool()
    {
        return m_BinReader.ReadBoolean();
    }

    //------------------------------------------------------------------

    public virtual long ReadLong()
    {
        return m_BinReader.ReadInt64();
    }

    //------------------------------------------------------------------

    public virtual ulong ReadULong()
    {
        return m_BinReader.ReadUInt64();
    }

    //------------------------------------------------------------------

    public virtual CTooFloat ReadTF()
    {
        // A CTooFloat is stored as its raw 64-bit value, matching WriteTF.
        return new CTooFloat(m_BinReader.ReadInt64());
    }

    //------------------------------------------------------------------

    public virtual byte ReadByte()
    {
        return m_BinReader.ReadByte();

    }

    //------------------------------------------------------------------

    public virtual sbyte ReadSByte()
    {
        return m_BinReader.ReadSByte();

    }
    //------------------------------------------------------------------
    ///<summary>
    /// Read a .NET string from binary stream.
    ///</summary>
    //------------------------------------------------------------------
    public virtual string ReadString()
    {
        // BinaryReader strings carry a 7-bit encoded length prefix, matching WriteString.
        return m_BinReader.ReadString();
    }

    //------------------------------------------------------------------
    ///<summary>
    /// Read a .NET string from text file.
    ///</summary>
    //------------------------------------------------------------------
    public virtual string ReadLine()
    {
        // The binary file has no line structure, so this version returns an empty string.
        return string.Empty;
    }

    //===========================================================================

    ///<summary>
    /// Reads all of the file into a byte array.
    ///</summary>
    public byte[] ReadAll()
    {
        // Asks for the whole file size but starts at the current position; BinaryReader.ReadBytes
        // then returns only the bytes that are left.
        return m_BinReader.ReadBytes((int)GetSize());
    }

    //------------------------------------------------------------------

    public virtual Vector3 ReadVector3()
    {
        // Reads three floats, x then y then z, in the order Write(Vector3) stores them.
        Vector3     V               = new Vector3();
        V.x = ReadFloat();
        V.y = ReadFloat();
        V.z = ReadFloat();

        return V;
    }    
    //------------------------------------------------------------------

    public virtual Quaternion ReadQuaternion()
    {
        // The order is w, x, y, z to match Write(Quaternion), so the two must change together.
        Quaternion  Q               = new Quaternion();
        Q.w = ReadFloat();
        Q.x = ReadFloat();
        Q.y = ReadFloat();
        Q.z = ReadFloat();

        return Q;
    }

    //===========================================================================

    ///<summary>
    /// Write a double to the file.
    ///</summary>
    virtual public void WriteDouble(double d)
    {
        m_BinWriter.Write(d);
    }
    //------------------------------------------------------------------
    ///<summary>
    /// Write a float to the file.
    ///</summary>
    virtual public void WriteFloat(float f)
    {
        m_BinWriter.Write(f);
    }
    //------------------------------------------------------------------
    ///<summary>
    /// Write a short to the file.
    ///</summary>
    virtual public void WriteShort(short s)
    {
        m_BinWriter.Write(s);
    }
    //------------------------------------------------------------------

    virtual public void WriteUShort(ushort s)
    {
        m_BinWriter.Write(s);
    }
    //------------------------------------------------------------------
    ///<summary>
    /// Write an int to the file.
    ///</summary>
    virtual public void WriteInt(int i)
    {
        m_BinWriter.Write(i);
    }
    //------------------------------------------------------------------

    virtual public void WriteUInt(uint i)
    {
        m_BinWriter.Write(i);
    }
    //------------------------------------------------------------------
    ///<summary>
    /// Write a Boolean to the file.
    ///</summary>
    virtual public void WriteBool(bool b)
    {
        m_BinWriter.Write(b);
    }

    //------------------------------------------------------------------
    ///<summary>
    /// Write a long to the file.
    ///</summary>
    virtual public void WriteLong(long i)
    {
        m_BinWriter.Write(i);
    }

    //------------------------------------------------------------------
    ///<summary>
    /// Write an unsigned long to the file.
    ///</summary>
    virtual public void WriteULong(ulong i)
    {
        m_BinWriter.Write(i);
    }

    //------------------------------------------------------------------
    ///<summary>
    /// Write a Float to the file.
    ///</summary>
    virtual public void WriteTF(CTooFloat v)
    {
        m_BinWriter.Write(v.m_f);
    }

    //------------------------------------------------------------------
    ///<summary>
    /// Write a single byte.
    ///</summary>
    virtual public void WriteByte(byte b)
    {
        m_BinWriter.Write(b);
    }
    //------------------------------------------------------------------
    ///<summary>
    /// Write a single signed byte.
    ///</summary>
    virtual public void WriteSByte(sbyte b)
    {
        m_BinWriter.Write(b);
    }
    //------------------------------------------------------------------
    ///<summary>
    /// Write a char.
    ///</summary>
    virtual public void WriteChar(char c)
    {
        m_BinWriter.Write(c);
    }
    //------------------------------------------------------------------
    ///<summary>
    /// Write an string to the stream.
    ///</summary>
    virtual public void WriteString(string Str)
    {
        // Length-prefixed, read back by ReadString.
        m_BinWriter.Write(Str);
    }

    //------------------------------------------------------------------
    ///<summary>
    ///  Write a string to a text file.
    ///</summary>
    virtual public void WriteLine(string Str)
    {
    }

    //===========================================================================

    ///<summary>
    /// Write the given Vector3 to the file.
    ///</summary>
    virtual public void Write(Vector3 v)
    {
        WriteFloat(v.x);
        WriteFloat(v.y);
        WriteFloat(v.z);
    }
    //------------------------------------------------------------------

    virtual public void Write(Quaternion q)
    {
        WriteFloat(q.w);
        WriteFloat(q.x);
        WriteFloat(q.y);
        WriteFloat(q.z);
    }
    //===========================================================================
    ///<summary>
    /// Read a TooFloat array from the file.
    ///</summary>
    public CTooFloat[] ReadArrayCTooFloat(int Size)
    {
        // Each element's m_f is read as a raw Int64. Write(CTooFloat[]) stores no count, so Size
        // has to come from elsewhere in the file.
        CTooFloat[]     MyArray             = new CTooFloat[Size];
        for (int i = 0; i < Size; i++)
            MyArray[i].m_f  = m_BinReader.ReadInt64();

        return MyArray;
    }
    public void Write(CTooFloat[] MyArray)
    {
        for (int i = 0, I = MyArray.Length; i < I; i++)
            m_BinWriter.Write(MyArray[i].m_f);
    }
    //------------------------------------------------------------------
    ///<summary>
    /// Read the int array from the file.
    ///</summary>
    public int[]        Read(int[] MyArray)
    {
        // Fills the given array in place and returns it. No length is read, so its size must match
        // what was written.
        for (int i = 0, I = MyArray.Length; i < I; i++)
            MyArray[i]  = m_BinReader.ReadInt32();

        return MyArray;
    }

    public int[]        ReadArrayInt(int Size)
    {
        return Read(new int[Size]);
    }
    /// <summary>
    /// No length prefix is written; the reader must know the count.
    /// </summary>
    public void         Write(int[] MyArray)
    {
        for (int i = 0, I = MyArray.Length; i < I; i++)
            m_BinWriter.Write(MyArray[i]);
    }

    //------------------------------------------------------------------

    public int[][] Read(int[][] MyArray)
    {
        // Filled row by row, and each row's own length decides how many ints it takes, so rows may
        // differ in length.
        for (int j = 0, J = MyArray.Length; j < J; j++)
            for (int i = 0, I = MyArray[j].Length; i < I; i++)
                MyArray[j][i]      = m_BinReader.ReadInt32();

        return MyArray;
    }

    public int[][]  ReadArrayInt(int Size0, int Size1)
    {
        // CArray.New builds the Size0 by Size1 jagged array that Read then fills.
        return Read(CArray.New<int>(Size0, Size1, true));
    }
    public void     Write(int[][] MyArray)
    {
        for (int j = 0, J = MyArray.Length; j < J; j++)
            for (int i = 0, I = MyArray[j].Length; i < I; i++)
                m_BinWriter.Write(MyArray[j][i]);
    }

    //--------------------------------------------------------

    public int          WriteChunk(ushort Id, int Size, byte[] Data)
    {
        // The header that GetChunkInfo reads (Version 0), then Size bytes of Data
        WriteUShort(Id);
        // Size must not exceed Data.Length. An id of 0 reads back as the end of the list, because
        // GetChunkInfo stops there.
        WriteInt(Size);
        WriteByte(0);
        Write(Data, Size);
        return Size;
    }

    //--------------------------------------------------------
    //   INFO : Get chunk information
    //--------------------------------------------------------

    public bool         GetChunkInfo(out ushort Id, out int Size, out int Version)
    {
        try
        {
            // An id of 0 marks the end of the chunk list and has no size after it. Any read
            // failure, such as reaching the end of the file, also returns false with all outputs
            // zero.
            Id          = ReadUShort();
            if (Id == 0)
            {
                Size        = 0;
                Version     = 0;
                return false;
            }
            
            Size        = ReadInt();
            Version     = ReadByte();
            return true;
        }
        catch
        {
            Id          = 0;
            Size        = 0;
            Version     = 0;
            return false;
        }
    }

    //--------------------------------------------------------

    public int          ReadChunk(ref ushort Id, ref int Size, byte[] Data)
    {
        // MaxSize -1 reads at most Data.Length bytes.
        return ReadChunk(ref Id, ref Size, Data, -1);
    }

    //------------------------------------------------------------------

    public int          ReadChunk(ref ushort Id, ref int Size, byte[] Data, int MaxSize)
    {
        // Reads up to MaxSize bytes (-1: Data's length) of the next chunk into Data and skips the
        // rest; returns the bytes read, 0 at the end of the list
        int     Version;
        if (!GetChunkInfo(out Id, out Size, out Version))
            return 0;

        // Example: with Size 100, a 64-byte Data and MaxSize -1, 64 bytes are read and the
        // position moves 36 further. Skipping Size - Nb from the current position lands at the
        // chunk's end even when Read returns fewer bytes.
        int     Nb      = Read(Data, Mathf.Min(Size, MaxSize < 0 ? Data.Length : MaxSize));
        SetPosition(GetPosition() + Size - Nb);
        return Nb;
    }
};
