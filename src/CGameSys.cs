using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Basic game system :
/// - load settings ( .ini)
/// - load/save player profiles
/// - init display and sound
/// - manage players input & other stuff !*
/// </summary>
public class CGameSys : MonoBehaviour
{
    public enum EInitializing { e_Done, e_Yes_GoingToStart, e_Yes_Started, e_Yes_On2ndFrame, e_StartGame, e_LoadingScene }
    public static EInitializing m_Initializing = EInitializing.e_Yes_GoingToStart;
    public static float m_ProcessFps = 1f;
    public static CRandom m_Random = new CRandom();

    // From former CGame
    public static long m_NbFrame = 0;                   // Virtual Frame
    public const float es_NoMusic = -1.0f;
    public static int m_NbPlayer = 1;
    public static CTooInterface[] m_pAttachedInput = new CTooInterface[es_MaxAttachedInterface];
    public static EDemoMode m_DemoMode = EDemoMode.e_DemoOff;

    public static bool m_Trial = true;
    public static bool m_ForcedTrial = false;

    public const string es_GameSysVersion = "2020.5.25"; // CSys -> CEtooApi -> CToo -> CGameSys -> CGame -> CTennis -> CTe.
    public const int es_MaxPan = 256;

    public UnityEngine.GameObject[] m_Background3D;
    public UnityEngine.Camera m_CameraBackground;
    public UnityEngine.Camera m_CameraMenu3D;
    public UnityEngine.Light m_MenuLight;

    public int m_LogGameplay;
    public static CGameSys m_pCurrent;
    public static double m_FixedTime;           // Remember last Fixed() time ( It should not deviate from m_ProcessTime)
    public static double m_ProcessTime;         // Current fixed time.   m_Time0 - m_ProcessTime = m_ProcessFixedDeltaTime = m_NbFrame*1000/Fps 

    public static float m_TimeByFrame;          // 1000/30
    public static float m_SecondByFrame;        // 1/30

    public static float m_MouseSens;
    public static float m_LastFixedTime;

    public static bool m_LoadingScreen43 = true;
    public static CTooFontEx m_DefaultFont;
    public static CTooFont m_DefaultFontParam;
    public static bool m_HasFocus = true;

    public static bool m_CanInitInterface = true;
    public static CChainList m_pTrackEntryStack = new CChainList();
    public static CTooFile m_pDemoFile = null;
    public static int m_DemoRename = -1;
    public static Mesh m_Quad;

    public static CMenuObject3d m_VisibilityCameraMenu3D;

    public static string[] DftJoyIniString = { "Up",          "AnalogAxeNeg 2"
                                        , "Down",			  "AnalogAxePos 2"
                                        , "Left",			  "AnalogAxeNeg 1"
                                        , "Right",			  "AnalogAxePos 1"
                                        , "MenuAction",	      "Button 1"
                                        , "MenuBack",	      "Button 2"
                                        , "MenuLower",	      "Button 3"
                                        , "MenuRaise",	      "Button 4"
                                        , "Menu",			  "Button 6"
                                        };
    public static string[] DftKeyIniString = { "Up",          "UpArrow"
                                        , "Down",			  "DownArrow"
                                        , "Left",			  "LeftArrow"
                                        , "Right",			  "RightArrow"
                                        , "MenuAction",		  "LeftAlt"
                                        , "MenuBack",		  "LeftControl"
                                        , "MenuLower",		  "x"
                                        , "MenuRaise",		  "c"
                                        , "Menu",			  "Return"
                                        };
    public static string[] m_pJoyIniString = DftJoyIniString;
    public static string[] m_pKeyIniString = DftKeyIniString;
    public static SFps m_Fps;
    public static SSmoothFps m_SmoothFps;
    public static int m_SmoothMouse;
    public static CTooInterface[] m_pInput;
    public static int m_MaxPlayers;
    public static int m_MaxDayTrial;
    public static int m_DevModeTest;
    public static EDemoStreaming m_DemoStreaming;
    public static EMenuState m_Menu;


    // From former CGameSys
    public static bool m_1stTimeRun = false;
    public static bool m_Pause = false;
    public static bool m_Active = false;
    public static bool m_SoundFx = false;
    public static bool m_OnAnotherThread;
    public static bool m_PausedFromSteamOverlay;
    public static int m_StatsVersion = 1;               // a new version resets the achievements (ResetAchievement)

    public static CTooIni.CSection m_pFxSection;
    public static CIniEntry m_pDevMode;
    public static CIniEntry m_FpsEntry;
    public static CTooFontEx m_pBigFont;

    public static CKeyboardHook m_KeyboardHook;
    public const string m_DefaultIni = "MyGame.ini";
    public static CMenuManagerSys m_pMenuManager;
    public static CNetworkSys m_pNetwork;
    public GUISkin m_MyGuiSkin;
    public static AppId_t m_SteamAppID;

    public static uint m_SteamAppIdNum = 10u;
    public static string m_TrialRegKey;
    public static string m_TrialOverMenu = "TrialOver.menu";
    public static string m_UserName = null;
    public static string m_UserEmail = null;
    public static string m_UserCode = null;
    public static string m_DemoName;
    public static string m_Profile;
    public static string m_DataFolder;
    public static string m_pScreenshot = null;
    public static string m_pIniDft;
    public static int m_DayLeft = 0;
    public static bool m_Steam = false;
    public static bool m_Modded;
    public static int m_NbInputButtons = 9;

    public static string[] g_pDefaultMusicFolder = { "Game", "Win", "Lost", "Menu", "Menu_Ingame" }; //if you customize this change GameTe.GetMusicIndex as well
    public static string[] m_pKeyForbidList = null;
    public static int m_NbKeys;
    public static int m_MeshLod;

    public static string[] m_pMusicMask;
    public static string[][] m_pMusicFile;
    public static EMusic m_CurrentMusic = EMusic.e_None;
    public static int m_NbSound;
    public static int m_NbMusic;

    public static float m_FxVolume;
    public static float m_MenuVolume;
    public static bool m_MusicOn;
    public static bool m_MusicLoop;

    public const int es_NbJoyButton = 20;
    public const int es_NbJoystick = 6;
    public const int es_NbJoystickAxis = 10;
    public const int es_MaxAttachedInterface = 9;

    public static System.Collections.Generic.Dictionary<string, C3dMenuObject> m_StringToSceneGameObject;

    public static string m_ScreenShotFileName;
    public static bool m_DoScreenShot;
    public static bool m_ScreenShotForCrashLog;
    public static byte[] m_CrashScreenshot;

    public const string es_FxSection = "SoundFxAc";
    private const int e_FT_Delay = 7;
    public static bool m_InvalidKey;
    public static bool m_Store;
    public string m_MenuPath = "Menu";

    public static string m_GameVersion = "0";
    public static string m_AlternateTextEntry = null;
    public static string m_AlternateTextSection = null;
    public static string m_GameName = null;
    public static string m_GameNameNoVersion = string.Empty;
    public static string m_GameNameShort = string.Empty;
    public static string m_GameUnityName = string.Empty;
    public static string m_pTrialAccount = null;
    public static string m_pInstallFolderFileCheck = null;
    public static uint m_GameBuild = 0u;
    public static uint m_GameSubBuild = 0u;
    public static string m_TrialCheckCode = "//";
    public static int m_DifficultyLevel = -1;
    public static int m_Difficulty3dLevel = -1;
    public static ulong m_KeyCrypt = 0ul;

    // Unity
    void Start()
    {
        Debug.Log("Start - CGameSys");
        FirstStaticInit(m_DefaultIni);
        StaticInit("ProutoZor");
    }

    public static float m_TimeScale
    {
        get { return UnityEngine.Time.timeScale; }
        set { UnityEngine.Time.timeScale = value; }
    }

    private float m_TimeScaleOnLostFocus;
    private bool m_FocusLost;

    #region static init
    public static bool m_BufferSoundAllowDuplicate;

    public void FirstStaticInit(string pIniDft = m_DefaultIni)
    {
        bool ResetStopWatch = CToo.m_StopWatch.StartIfNeeded();
        if (m_pCurrent == null)
        {
            m_pCurrent = this;
        }

        CAssert.Check(true, "Int size isn't 4-byte ?!?");

        CMenuManagerSys.SetSysCursor(CMenuManagerSys.ESystemCursor.e_Everywhere, true);
        Application.SetStackTraceLogType(UnityEngine.LogType.Log, StackTraceLogType.None);
        string ModMagic = CTooFile.InitModding("Steam->");    // before Images.ini is read: its mods' Images_Mod.ini apply
        CImage.StaticInit();
        CGui.StaticInit();

        m_DefaultFont = new CTooFontEx("HugeChars")
        {
            m_Color = Color.white,
            m_BackgroundColor = CGui.GetColor(0.0f, 0.0f, 0.0f, 0.5f),
            m_Width = 8.0f,
            m_Height = 12.0f,
            m_LineHeight = 8.0f + 2.4f,
            m_JustifyH = CGui.EAlign.e_Left,
            m_BackgroundType = CTooFont.EBackgroundType.e_Rectangle
        };

        m_DefaultFontParam = new CTooFont();
        m_DefaultFontParam.CopyFrom(m_DefaultFont);

        var EmailIsFromSteam = false;
        string AccountName = pIniDft;
        m_pIniDft = pIniDft;
        CToo.m_Ini = GetDefaultIni(AccountName);
        m_Profile = CTooFile.GetBasePath();

        m_Profile += "Profiles";
        CTooFile.CreateDir(m_Profile);
        m_Profile += '/';
        if (ModMagic != null && !ModMagic.Equals("<None>", StringComparison.OrdinalIgnoreCase))
        {
            m_Profile += ModMagic;
        }
        else
        {
            m_Profile += CToo.m_Ini.GetString("Game", "Profile", "Default");
        }
        EmailIsFromSteam = CToo.m_Ini.GetBool("Game", "ProfileStartUp", false);
        if (CTooFile.GetName(m_Profile).Length == 0)
        {
            m_Profile += "Default";
        }
        if (!string.Equals(CTooFile.GetName(m_Profile), "Default", StringComparison.InvariantCultureIgnoreCase))
        {
            AccountName = m_Profile + ".ini";
            if (CTooFile.Exist(AccountName))
            {
                CToo.m_Ini = new CTooIni(AccountName, true, false);
                Debug.LogFormat("\tLoading {0}\n", m_Profile);
            }
            else
            {
                Debug.LogFormat("\tWarning: {0} doesn't exist\n", AccountName);
                CToo.m_Ini.m_FileName = AccountName;
            }
        }
        SetDefaultIniEntries();

        CToo.m_Ini.SetValue("Game", "Profile", CTooFile.GetName(m_Profile));
        CToo.m_Ini.SetValue("Game", "ProfileStartUp", EmailIsFromSteam);

        m_pDevMode = TrackEntry("3dEngine", "DevMode");
        m_DevModeTest = CToo.m_Ini.GetInt("3dEngine", "DevModeTest", 0);

        CToo.m_Ini.m_pAlternate = new CTooIni("Specifics/Ini/GameSys.ini", true, false);
        if (m_GameBuild == 0)
        {
            m_GameBuild = (uint) CToo.m_Ini.m_pAlternate.GetInt("Game", "Build");   // The build the network reports
        }
        var Lang = GetLangage();
        Debug.LogFormat("\tLanguage = {0}\n", Lang);
        {
            int AlternateText = CToo.m_Ini.GetInt(m_AlternateTextEntry, m_AlternateTextSection, 0);
            CMenuManagerSys.ParseLanguageFile(Lang, AlternateText, "Text");
        }
        // Init camera and lights
        if (m_CameraMenu3D != null)
        {
            m_VisibilityCameraMenu3D = m_CameraMenu3D.gameObject.AddComponent<CMenuObject3d>();
            m_VisibilityCameraMenu3D.enabled = false;
        }


        UpdateDisplay(true);
        if (ResetStopWatch)
        {
            CToo.m_StopWatch.Stop();
        }
    }
    //--------
    public bool StaticInit(string GameName)
    {
        if (m_GameName != null) return true;
        m_pCurrent = this;
        DontDestroyOnLoad(this);
        if (m_Background3D != null)
        {
            for (var I = 0; I < m_Background3D.Length; ++I)
            {
                DontDestroyOnLoad(m_Background3D[I]);
            }
        }
        DontDestroyOnLoad(m_CameraBackground);
        DontDestroyOnLoad(m_CameraMenu3D);
        if (m_MenuLight != null)
        {
            DontDestroyOnLoad(m_MenuLight);
        }
        var Ret = true;
        m_GameName = GameName;
        m_NbKeys = 0;

        Debug.LogFormat("Device Model : {0}\nOS : {1}\nCPU : {2} @{3} x {4} ; RAM: {5}GB\nGPU : {6} - {7} - {8}MB ({9} / Shader Level {10} / Graphics {11})",
          SystemInfo.deviceModel, SystemInfo.operatingSystem, SystemInfo.processorType, SystemInfo.processorFrequency, SystemInfo.processorCount,
          (SystemInfo.systemMemorySize + 256) / 1024,
          SystemInfo.graphicsDeviceName, SystemInfo.graphicsDeviceType, SystemInfo.graphicsMemorySize, SystemInfo.graphicsDeviceVersion, SystemInfo.graphicsShaderLevel, Graphics.activeTier
        );
        double StartMs;
        var CurrentDir = "<GetCurrentDirectory() Crashed>";
        try { CurrentDir = Directory.GetCurrentDirectory(); }
        catch { }
        Debug.LogFormat("maxQueuedFrames = {0} ; Current Working Dir = {1}\n", QualitySettings.maxQueuedFrames, CurrentDir);
        if (CurrentDir.Equals("D:\\Unity - All Versions\\Projects\\Tennis Elbow 4", StringComparison.OrdinalIgnoreCase))
        {
            Directory.SetCurrentDirectory(CurrentDir + "/Build");
        }
        if (!CToo.m_StopWatch.IsRunning())
        {
            CToo.m_StopWatch.Start(true);
            StartMs = -1.0;
        }
        else
        {
            StartMs = CToo.m_StopWatch.GetElapsedMs();
        }
        CToo.m_RootMonoBehaviour = this;
        m_Random.SetSeed((uint) CToo.GetRand(4294967296.0f), 613566701, 858993401);
        m_Random.SaveSeed();
        CToo.m_Random.SetSeed((uint) CToo.GetMilliseconds(), 613566701, 858993401);
        CToo.m_RandSeed = (uint) CToo.GetRand(4294967296.0f);
        m_FpsEntry = TrackEntry("Intern", "Fps");
        CToo.m_InBrowser = CToo.m_Ini.GetBool("3dEngine", "InBrowser", false);
        CDataPrivacy.SetAnalytics(CToo.m_Ini.GetBool("Game", "Analytics", false));
        CheckTrial();
        // Stat and achievement ids are the enums' names without "e_" (the stat "StatsVersion" included)
        var StatId = Enum.GetNames(typeof(EAchievementStat)).Take((int) EAchievementStat.e_Nb).Select(N => N.Substring(2)).ToArray();
        CAchievements.Init(m_StatsVersion, Enum.GetNames(typeof(EAchievement)).Take((int) EAchievement.e_Nb).Select(N => N.Substring(2)).ToArray(), StatId, new CAchievements.EStatTypes[StatId.Length], ResetAchievementStatic);

        if (m_GameNameShort == null)
        {
            m_GameNameShort = m_GameNameNoVersion;
        }

        m_DataFolder = CTooFile.GetBasePath();

        CToo.m_Ini.SetValue("Intern", "GameNameVersion", m_GameName);
        CToo.m_Ini.SetValue("Intern", "GameNameNoVersion", m_GameNameNoVersion);
        CToo.m_Ini.SetValue("Intern", "GameNameShort", m_GameNameShort);
        CToo.m_Ini.SetValue("Intern", "UserFolder", m_Profile);
        CToo.m_Ini.SetValue("Intern", "DataFolder", m_DataFolder);
        CToo.m_Ini.SetValue("Intern", "Log", CToo.GetLogFilename());
        CToo.m_Ini.SetValue("Display", "Width", Screen.width);
        CToo.m_Ini.SetValue("Display", "Height", Screen.height);

        m_LogGameplay = 0;
        m_LogGameplay = CToo.m_Ini.GetInt("Game", "LogGamePlay", m_LogGameplay);
        CToo.m_Ini.SetValue("Display", "Window", !Screen.fullScreen);
        if (CToo.m_Ini.GetBool("3dEngine", "1stTime", true))
        {
            FirstTimeInit();
        }
        Debug.LogFormat("===> GameSys Init <=== (core version: {0}; for: {1})\n", es_GameSysVersion, GameName);
        m_MeshLod = CToo.m_Ini.GetInt("3dEngine", "MeshLOD", 0);
        m_Modded = CTooFile.m_ModPath != null && CTooFile.m_ModPath.m_Count > 0 || (CTooFile.m_AllMod != null && CTooFile.m_AllMod.Length > 0);

        if (Directory.Exists(m_DataFolder + "Menu"))
        {

            Debug.Log("'Menu' folder exists");
            m_Modded = true;
        }
        else
        {
            Debug.Log("No Extra Menu\n");
        }
        if (Directory.Exists(m_DataFolder + "Models"))
        {

            Debug.Log("'Models' folder exists\n");
            m_Modded = true;
        }
        else
        {
            Debug.Log("No Extra Models\n");
        }

        CInput.Init(CToo.m_Ini);
        CSoundEngine.Init(16);
        m_pFxSection = CSoundEngine.m_Ini.FindSection(es_FxSection, true);
        if (m_pMenuManager == null)
        {
            // Only one instance, with the first (hard coded !) controller class
            m_pMenuManager = new CMenuManagerSys();
        }
        if (m_pNetwork == null)
        {
            m_pNetwork = new CNetworkSys();
            if (!m_pNetwork.Init())
            {
                m_pNetwork = null;  // No network for a modded trial
            }
        }
        if (m_MaxPlayers == 0)
        {
            m_MaxPlayers = CToo.m_Ini.GetInt("Game", "MaxPlayers", 1);
        }
        if (m_MaxDayTrial == 0)
        {
            m_MaxDayTrial = CToo.m_Ini.GetInt("Game", "MaxDayTrial", 10);
        }
        CToo.m_Ini.SetValue("Intern", "PakAllSigned", !m_Modded);

        if (m_Trial)
        {
            Debug.Log("\tTrial version\n");
        }
        else
        {
            int Sep = m_UserEmail.IndexOf('@');
            string Name = Sep >= 0 ? m_UserEmail.Substring(0, Sep) : m_UserEmail;
            if (m_Steam && SteamManager.Initialized)
            {
                Name += " - " + SteamUser.GetSteamID();
            }
            Debug.LogFormat("\tFull version ( {0} )\n", Name);
        }
        if (m_SteamAppIdNum != 0)
        {
            m_SteamAppID.m_AppId = m_SteamAppIdNum;
            if (m_Steam && SteamManager.Initialized)
            {
                var Doy = DateTime.Now.DayOfYear;
                var DeltaDay = Doy - CToo.m_Ini.GetInt("Menu", "LastSteamCheck", -10);
                var NoReview = CToo.m_Ini.GetBool("Menu", "SteamNegReview", false);
                if (CToo.m_Ini.GetBool("Menu", "SteamSupport", true))
                {
                    if ((DeltaDay >= (NoReview ? 5 : 1) || DeltaDay < 0))
                    {
                        CheckSteamReview();
                        CToo.m_Ini.SetValue("Menu", "LastSteamCheck", Doy);
                    }
                }
            }
        }

        // Init joystick 
        var JoyNames = Input.GetJoystickNames();
        for (var i = 0; i < m_pAttachedInput.Length; ++i)
        {
            CTooInterface CopyFrom = null;
            var In = (EInput) i;
            if (In == EInput.e_Keyboard2)
            {
                CopyFrom = m_pAttachedInput[(int) EInput.e_Keyboard1];
            }
            else if (In > EInput.e_Joystick1 && (int) In < es_MaxAttachedInterface && In - EInput.e_Joystick1 >= JoyNames.Length)
            {
                CopyFrom = m_pAttachedInput[(int) EInput.e_Joystick1];
            }
            m_pAttachedInput[i] = new CTooInterface(In, m_NbInputButtons, 2, CopyFrom);
        }
        m_pAttachedInput[(int) EInput.e_Mouse].m_DeadZone = 0.0f;

        m_pInput = new CTooInterface[m_pAttachedInput.Length];
        for (var I = 0; I < m_pInput.Length; ++I)
        {
            m_pInput[I] = m_pAttachedInput[I];
        }
        m_SmoothMouse = Mathf.Clamp(CToo.m_Ini.GetInt("Controller", "MouseFilter", 1), 0, 2);

        InitInterface();


        // Start process some CTooDisplay parameter.
        if (m_NbMusic == 0)
        {
            m_NbMusic = 5;
        }

        m_pMusicFile = new string[m_NbMusic][];

        if (m_pMusicMask == null)
        {
            CAssert.Check(m_NbMusic == 5, string.Empty);
            m_pMusicMask = g_pDefaultMusicFolder;
        }

        InitSound();

        m_SmoothFps.Init(10);
        m_Fps = new SFps(0.5f);

        m_ProcessFps = Mathf.Clamp(CToo.m_Ini.GetFloat("Game", "FrameBySecond", 30), 10, 2000);
        Time.fixedDeltaTime = 1 / m_ProcessFps;
        Application.targetFrameRate = Mathf.Clamp(CToo.m_Ini.GetInt("3dEngine", "MaxFps", 144), 5, 2000);
        m_TimeByFrame = 1000 / m_ProcessFps;
        m_SecondByFrame = 1 / m_ProcessFps;

        m_MouseSens = CToo.m_Ini.GetFloat("Controller", "MouseSensibility", 1.0f);

        if (m_MouseSens <= 0.0f)
        {
            m_MouseSens = 1.0f;
        }
        else
        {
            m_MouseSens = Mathf.Clamp(m_MouseSens, 0.001f, 30);
        }

        m_TimeScale = Mathf.Clamp(CToo.m_Ini.GetFloat("Game", "TimeScale", 1.0f), 0.001f, 1000);
        m_Active = false;  // Default behaviour : don't run in background

        if (m_GameNameNoVersion.Length == 0)
        {
            InitMenu(StartMs);
            m_Menu = EMenuState.e_Running;
        }
        else
        {
            m_Menu = Ret ? EMenuState.e_NeedDelayedInit : EMenuState.e_InitializationFailed;
        }
        CToo.m_Ini.SetValue("Intern", "OsTag", CToo.GetOsTag());
        CToo.m_Ini.SetValue("Intern", "OsNum", CToo.GetOsNum());
        CToo.m_Ini.SetValue("Intern", CToo.GetOsTag(), true);
        ResetTime();

        if (m_Background3D.Length > 0)
        {
            m_Quad = m_Background3D[0].GetComponent<MeshFilter>().mesh;
        }

        // Keyboard Hook setup.
        var KeyboardHook = (EKeyboardHookState) CToo.m_Ini.GetInt("Controller", "KeyboardHook", 0);
        if (KeyboardHook == EKeyboardHookState.e_NotTested)
        {
            CToo.m_Ini.SetValue("Controller", "KeyboardHook", (int) EKeyboardHookState.e_Crashed);
            CToo.m_Ini.Save(null);
        }

        if (KeyboardHook != EKeyboardHookState.e_Crashed)
        {
              m_KeyboardHook = new CKeyboardHook(
                    CKeyboardHook.Parameters.e_DisableWindowsKey 
                    );

        }
        else
        {
            Debug.Log("KeyboardHook crashed so skipping it this launch. Set [Controller] KeyboardHook to 0 in your Tennis.ini to retry.\n");
        }

        if (KeyboardHook == EKeyboardHookState.e_NotTested)
        {
            CToo.m_Ini.SetValue("Controller", "KeyboardHook", (int) EKeyboardHookState.e_Ok);
            CToo.m_Ini.Save(null);
        }

        m_CameraMenu3D.gameObject.SetActive(false);
        return true;
    }

    void CheckSteamReview()
    {
        var SteamID = SteamUser.GetSteamID();
        var Str = String.Format("https://{2}/profiles/{0}/recommended/{1}/", SteamID, m_SteamAppID, CToo.m_Ini.GetString("Menu", "SteamCommunityHost", "steamcommunity.com"));
        CInternet.LoadUrlAsync(Str, SteamReviewChecked);
    }

    void SteamReviewChecked(UnityEngine.Networking.UnityWebRequest www)
    {
        if (!CInternet.GotError(www))
        {
            var Str = www.downloadHandler.text;
            var Neg = Str.Contains(String.Format("/apps/{0}/", m_SteamAppID)) && Str.Contains("/icon_thumbsDown.png") && !Str.Contains("#--##");
            if (Neg)
            {
                CToo.ShellOpen(String.Format("http://www.solrovia.example/SteamSupport.php?Game={0}&Id={1}", m_SteamAppID, SteamUser.GetSteamID()));
            }
            CToo.m_Ini.SetValue("Menu", "SteamNegReview", Neg);
        }
    }

    /// <summary>Searches for Ini string to be attached to an EInput enum</summary>
    /// <returns>null is returned when no match has been found</returns>
    public static string StringKey2Ini(string Section, string Entry, string Str)
    {
        if (Section == "Keys0")
        {
            for (var i = 0; i < CInput.m_KeyName.Length; ++i)
            {
                var DefaultKeyName = CToo.m_Ini.GetString(Section, CInput.m_KeyName[i], CInput.m_DefaultKey[i * 2]);
                if (DefaultKeyName.Equals(Str, StringComparison.OrdinalIgnoreCase))
                {
                    return CInput.m_KeyName[i];
                }
            }
            return null;
        }
        return StringJoy2Ini(Section, Entry, Str, m_pKeyIniString);
    }

    /// <summary>Searches for Ini string to be attached to an EInput enum</summary>
    /// <returns>null is returned when no match has been found</returns>
    public static string StringJoy2Ini(string Section, string Entry, string Str, string[] pJoyIniString = null)
    {
        var UsageIndex = EInButton.e_Up;
        if (pJoyIniString == null)
        {
            pJoyIniString = m_pJoyIniString;
        }

        for (var i = 0; i < pJoyIniString.Length; i += 2)
        {
            if (pJoyIniString[i] == Entry)
            {
                UsageIndex = (EInButton)(i / 2);
                break;
            }
        }

        var IsAnalog = UsageIndex >= EInButton.e_MovePlayer && UsageIndex <= EInButton.e_CameraRight;
        var IsJoyDigital = UsageIndex > EInButton.e_CameraRight && UsageIndex <= EInButton.e_AutoAcceleration;
        var IsLeftJoystick = UsageIndex >= EInButton.e_AutoAcceleration;
        var IsKeyboard2 = (UsageIndex >= EInButton.e_DropSetGame) && (UsageIndex <= EInButton.e_SoftCourt);
        var From = IsLeftJoystick ? 44 : 0;
        var Actual = EInButton.e_Up;
        var To = IsAnalog ? 16 : IsKeyboard2 ? 26 : IsLeftJoystick ? pJoyIniString.Length : 44;

        for (var i = From; i < To && i < pJoyIniString.Length; i += 2, Actual++)
        {
            if (IsJoyDigital && (Actual >= EInButton.e_MovePlayer && Actual <= EInButton.e_CameraRight || !IsKeyboard2 && Actual >= EInButton.e_DropSetGame && Actual <= EInButton.e_SoftCourt))
            {
                continue;
            }
            var IniStr = CToo.m_Ini.GetString(Section, pJoyIniString[i], pJoyIniString[i + 1]);
            if (IniStr.Equals(Str, StringComparison.OrdinalIgnoreCase))
            {
                return pJoyIniString[i];
            }
        }
        return null;
    }

    public virtual CInputData.EFlag GetInputDataFlag(EInButton Button)
    {
        CInputData.EFlag Flag = 0;
        CAssert.Check(false, "CGameTe. should be called instead !");
        if (Button == EInButton.e_Left || Button == EInButton.e_LastDirection)
        {
            Flag |= CInputData.EFlag.e_Independant;  //Independant: not used elsewhere in the UI
        }
        if (Button <= EInButton.e_LastDirection)
        {
            Flag |= CInputData.EFlag.e_Direction;
        }
        return Flag;
    }

    public virtual int GetInputDataContext(EInButton Button)
    {
        CAssert.Check(false, "CGameTe. should be called instead !");
        return 0;
    }

    /// <summary>If should use a button strike along with an analog device
    ///  Redifine in game to adjust EInButton.MouseMove value to point to first button</summary>
    public virtual int GetFirstMouseStrikeButton()
    {
        return 9; // First 3dButton in EInButton (CGameTe.   )
    }

    /// <param name="n">index of the set</param>
    /// <returns>The name of the ini section containing the settings</returns>
    public static string GetSectionForInterface(EInput n)
    {
        switch (n)
        {
            case EInput.e_Mouse:
                return "Mouse";

            case EInput.e_Keyboard1:
            case EInput.e_Keyboard2:
                return "KeysN" + (char) ('1' + n - EInput.e_Keyboard1);

            default:// EInput.e_Joystick1:
                var JoystickNumber = n - EInput.e_Joystick1;
                return "JoyN" + (char) ('1' + JoystickNumber);
        }
    }

    //
    private void InitInput(CTooInterface pInput, EInput n)
    {
        var Section = GetSectionForInterface(n);

        switch (n)
        {
            case EInput.e_Mouse:
                {
                    // Note: Button number 4 should match the first jpg button
                    // 0:Up 1:Down 2:Left 3:Right
                    pInput.SetInputData(0, "Mouse Y", true, GetInputDataFlag(EInButton.e_Up), 0);
                    pInput.SetInputData(1, "Mouse Y", false, GetInputDataFlag(EInButton.e_Down), 0);
                    pInput.SetInputData(2, "Mouse X", true, GetInputDataFlag(EInButton.e_Left), 0);
                    pInput.SetInputData(3, "Mouse X", false, GetInputDataFlag(EInButton.e_LastDirection), 0);
                    // mouse Jpg buttons 
                    for (int i = 0, j = 0; i < 4; ++i)
                    {
                        if (j == 2) ++j;  // skip button1L
                        var In = EInButton.e_MovePlayer + i;
                        pInput.SetInputData((int) In, new CInputCombination(j), GetInputDataFlag(In) | CInputData.EFlag.e_Independant, 0);
                        ++j;
                    }

                    // e_StrikeSmall, e_StrikeLarge, e_Aspire 
                    var F = GetFirstMouseStrikeButton();
                    for (var I = 0; I < 3; ++I)
                    {
                        var In = (EInButton) (F + I);
                        pInput.SetInputData((int) In, new CInputCombination(I), GetInputDataFlag(In) | CInputData.EFlag.e_Independant, 0);
                    }
                }
                break;

            case EInput.e_Keyboard1:
            case EInput.e_Keyboard2:
                {
                    for (var i = 0; i < m_NbInputButtons; ++i)
                    {
                        KeyCode Code;
                        var Key = CToo.m_Ini.GetString(Section, m_pKeyIniString[i * 2], m_pKeyIniString[i * 2 + 1]);
                        var Tokens = CToo.GetToken(Key, '+');
                        var TempCombi = new CInputCombination();
                        for (int j = 0; j < 2; j++)
                        {
                            var CurButton = 0;
                            for (var Cb = 0; Cb < Tokens.Length; ++Cb)
                            {
                                var CombiString = Tokens[Cb];
                                if (!CInput.m_KeyNameToCode.TryGetValue(CombiString, out Code))
                                {
                                    if (j == 0)
                                        Debug.LogWarningFormat("Warning: '{0}' isn't a key name (for [{1}]->{2})",
                                        CombiString, Section, m_pKeyIniString[i * 2]);
                                    continue;
                                }
                                if (j == 1)
                                {
                                    TempCombi.m_Button[CurButton] = (int) Code;
                                }
                                ++CurButton;
                            }
                            if (j == 0)
                            {
                                if (CurButton > 0)
                                {
                                    TempCombi.m_Button = new int[CurButton];
                                }
                                else
                                {
                                    CInput.m_KeyNameToCode.TryGetValue(m_pKeyIniString[i * 2 + 1], out Code);
                                    TempCombi.Set(Code);
                                    break;
                                }
                            }
                        }
                        pInput.SetInputData(i, TempCombi, GetInputDataFlag((EInButton) i), GetInputDataContext((EInButton) i));
                    }
                }
                break;

            default:
                pInput.m_Available = true;  // enable interface
                for (var i = 0; i < m_NbInputButtons; ++i)
                {
                    var ButtonName = m_pJoyIniString[i * 2];
                    var IniEntry = CToo.m_Ini.GetString(Section, ButtonName, m_pJoyIniString[i * 2 + 1]);
                    if (IniEntry == "0")
                    { // Erase & force default value
                        IniEntry = m_pJoyIniString[i * 2 + 1];
                    }
                    var Tokens = CToo.GetToken(IniEntry, '+');
                    var Combination = new CInputCombination();
                    for (var j = 0; j < 2; j++)
                    {
                        var Button = 0;
                        var Axis = 0;
                        for (var Cb = 0; Cb < Tokens.Length; Cb++)
                        {
                            var CombiString = Tokens[Cb];

                            if (CToo.StartsWith(CombiString, "Button "))
                            {
                                if (j == 1)
                                {
                                    Combination.m_Button[Button] = CToo.ParseInt(CombiString, "Button ".Length) - 1;
                                }
                                ++Button;
                            }
                            else
                            {
                                if (CToo.StartsWith(CombiString, "AnalogAxeNeg "))
                                {
                                    if (j == 1)
                                    {
                                        Combination.m_Axis[Axis] = -CToo.ParseInt(CombiString, "AnalogAxeNeg ".Length);
                                    }
                                }
                                else if (CToo.StartsWith(CombiString, "AnalogAxePos "))
                                {
                                    if (j == 1)
                                    {
                                        Combination.m_Axis[Axis] = CToo.ParseInt(CombiString, "AnalogAxeNeg ".Length);
                                    }
                                }
                                else
                                {
                                    if (j == 0)
                                    {
                                        Debug.LogWarningFormat("Warning: '{0}' in '{1}/{2}' is not a Type of axis", CombiString, Section, ButtonName);
                                    }
                                    Axis--;
                                }
                                ++Axis;
                            }
                        }
                        if (j == 0)
                        {
                            if (Button > 0)
                            {
                                Combination.m_Button = new int[Button];
                            }
                            if (Axis > 0)
                            {
                                Combination.m_Axis = new int[Axis];
                            }
                        }
                    }

                    pInput.SetInputData(i, Combination, GetInputDataFlag((EInButton) i), GetInputDataContext((EInButton) i));
                }
                break;
        }

        pInput.FinalInit();
    }

    // To be called when changing resolution
    public static void SetJoyDeadZone(float DeadZone = -1.0f)
    {
        for (var Ai = EInput.e_Joystick1; (int) Ai < es_MaxAttachedInterface; ++Ai)
        {
            if (DeadZone < 0)
            {
                var Section = "Joy" + ((Ai - EInput.e_Joystick1) + 1) + 'X';
                m_pAttachedInput[(int) Ai].m_DeadZone = CToo.m_Ini.GetFloat(Section, "DeadZone", 35) * 0.01f;
                m_pAttachedInput[(int) Ai].m_AimDeadZone = CToo.m_Ini.GetFloat(Section, "AimDeadZone", 50) * 0.01f;
            }
            else
            {
                m_pAttachedInput[(int) Ai].m_DeadZone = DeadZone;
            }
        }
    }

    public static void InitJoystickList()
    {
        var JoystickNames = Input.GetJoystickNames();
        var Txt = "Controllers found: ";
        if (JoystickNames == null || JoystickNames.Length == 0)
        {
            Txt += "None";
        }
        var IgnoreList = CToo.m_Ini.GetString("Controller", "Ignore", "wheel pedal handbrake").ToLowerInvariant();
        var Ignore = CToo.GetToken(IgnoreList, ' ');
        var NoController = CMenuManagerSys.GetTextDirect(m_Steam ? "NoControlSteam" : "NoController");
        for (var i = 1; i <= es_NbJoystick; ++i)
        {
            string JoystickName;
            if (JoystickNames != null && JoystickNames.Length > 0)
            {
                JoystickName = JoystickNames[(i - 1) < JoystickNames.Length ? i - 1 : 0];
            }
            else
            {
                JoystickName = NoController;
            }

            if (JoystickNames != null && i - 1 < JoystickNames.Length)
            {
                if (i > 1)
                {
                    Txt += " - ";
                }
                Txt += string.Format("#{0} {1}", i, JoystickName);
                m_pAttachedInput[(int) EInput.e_Joystick1 + i - 1].m_Name = JoystickName;

                var LowName = JoystickName.ToLowerInvariant();
                for (var j = 0; j < Ignore.Length; ++j)
                {
                    if (LowName.Contains(Ignore[j]))
                    {
                        m_pAttachedInput[(int) EInput.e_Joystick1 + i - 1].m_Available = false;
                        Txt += " [Ignored]";
                        break;
                    }
                }
            }

            CToo.m_Ini.SetValue("Intern", "JoyName" + (char) ('1' + i - 1), JoystickName);
        }
        if (m_Initializing != EInitializing.e_Done)
        {
            Debug.Log(Txt);
        }
    }

    public void InitInterface()
    {
        if (!m_CanInitInterface)
        {
            return;
        }
        for (var i = EInput.e_Mouse; i < EInput.e_Max; ++i)
        {
            InitInput(m_pAttachedInput[(int) i], i);
        }
        for (var I = 0; I < m_pInput.Length; ++I)
        {
            string PlayerEntry = "Player" + (char) ('1' + I);
            var UseNum = Mathf.Clamp(CToo.m_Ini.GetInt("Controller", PlayerEntry, I + 1), 0, es_MaxAttachedInterface - 1);
            m_pInput[I] = m_pAttachedInput[UseNum];
        }

        if (m_Menu != EMenuState.e_Running)
        {
            // BUG Note: Dead Zone won't be correct if the menu doesn't need the mouse inside
            SetJoyDeadZone();
        }

        InitJoystickList();
        CInput.InitKeys(CToo.m_Ini);
    }
    //
    #endregion
    /// <summary>To be called on language change</summary>
    public static void SetIniEntry()
    {
        var Prev = m_pTrackEntryStack.m_First as CIniEntry;

        while (Prev != null)
        {
            Prev.m_pEntry = GetEntry(Prev.m_pSectionName, Prev.m_pEntryName, 0, true);
            Prev = Prev.m_Next as CIniEntry;
        }
    }
    //
    //
    public static void InitSound()
    {
        Debug.Log("\n=====> Sound init <=====\n");
        m_SoundFx = false;
        m_NbSound = 0;

        m_SoundFx = CToo.m_Ini.GetBool("Sound", "SoundOn", true);
        if (m_pMusicFile[0] == null)
        {
            CTooIni MusicIni = new CTooIni("Specifics/Ini/Music.ini");
            for (int I = 0; I < m_NbMusic; ++I)
            {
                CountMusic(I, MusicIni);
            }
        }
        m_pCurrent.UpdateFxVolume();
        bool OldMusicOn = m_MusicOn;
        m_MusicOn = CToo.m_Ini.GetBool("Sound", "MusicOn", true);
        if (m_MusicOn != OldMusicOn)
        {
            if (m_MusicOn)
            {	// Restart last music if needed
                if (m_CurrentMusic != EMusic.e_None)
                {
                    PlayMusic(m_CurrentMusic, m_MusicLoop);
                }
            }
            else
            {
                StopAllMusic();
            }
        }
    }

    public virtual void Registered()
    {
    }

    public virtual void UpdateFxVolume()
    {
        m_FxVolume = Mathf.Clamp01(CToo.m_Ini.GetFloat("Sound", "FxVolume", 1.0f));
        m_MenuVolume = Mathf.Clamp01(CToo.m_Ini.GetFloat("Sound", "MenuVolume", 1.0f));
    }

    public static void UpdateMusicVolume()
    {
        if (!m_MusicOn)
        {
            CSoundEngine.StopAmbience();
            return;
        }
        CSoundEngine.m_MusicVolume = CToo.m_Ini.GetFloat("Sound", "MusicVolume", 0.8f);
        CSoundEngine.CChannel Channel = CSoundEngine.GetTrack();
        Channel.m_AudioSource.volume = CSoundEngine.GetCurrentTrackVolume();
    }

    public virtual bool UpdateVideo()
    {
        return UpdateVideoSub();
    }

    /// <param name="OnlyIfNeedToApplyRefreshRate">True when resolution/fullScreen aren't supposed to change but the refresh rate may</param>
    public bool UpdateVideoSub(bool OnlyIfNeedToApplyRefreshRate = false)
    {
        Screen.SetResolution(CToo.m_Ini.GetInt("Display", "Width", 1280), CToo.m_Ini.GetInt("Display", "Height", 720),
            !CToo.m_Ini.GetBool("Display", "Window", true), CToo.m_Ini.GetInt("Display", "RefreshRate", 60));
        return true;
    }

    public virtual bool UpdateDisplay(bool StartUp = false)
    {
        if (StartUp)
        {
            CToo.m_Ini.SetValue("3dEngine", "Quality", QualitySettings.GetQualityLevel());
        }
        else
        {
            var PrevDist = QualitySettings.shadowDistance;
            QualitySettings.SetQualityLevel(CToo.m_Ini.GetInt("3dEngine", "Quality", 5));
            QualitySettings.shadowDistance = PrevDist;
        }
        Texture.SetGlobalAnisotropicFilteringLimits(1 + QualitySettings.GetQualityLevel() / 2, 16); // x3-16
        QualitySettings.vSyncCount = CToo.m_Ini.GetBool("Display", "VSync", true) ? 1 : 0;
        return true;
    }

    public virtual void ScreenReset()
    {
    }

    public virtual bool LoadScene(string Name)
    // https://answers.unity.com/questions/407809/deep-profile-spikewhat-is-newscene-at-the-scene-m.html
    // https://forum.unity.com/threads/deep-profile-spike-what-is-newscene-at-the-scene-manager-awake.397050/
    {
        Scene s = SceneManager.GetActiveScene();
        bool ret = false;
        if (s.name != Name)
        {
            if (m_StringToSceneGameObject == null)
            {
                m_StringToSceneGameObject = new System.Collections.Generic.Dictionary<string, C3dMenuObject>();
            }
            else
            {
                m_StringToSceneGameObject.Clear();
            }

            StartCoroutine(LoadSceneSub(Name));

            ret = true;
        }
        return ret;
    }
    //
    public virtual void UnsetScene(string Name)
    {
    }
    //
    public IEnumerator LoadSceneSub(string Name)
    {
        yield return null;      // wait one frame to reduce heap alloc peaks 

        SceneManager.LoadScene(Name);
    }
    // Low level process messages + inputs

    public static void ProcessAllInput(bool Force = false)
    {
        if (CMenuManagerSys.m_InProcess && !Force)
        {
            return;
        }

        CInput.Process();
        for (var i = EInput.e_Mouse; i < EInput.e_Max; ++i)
        {
            var pD = m_pAttachedInput[(int) i];
            if (!pD.m_Available)
            {
                continue;
            }
            pD.Process();
        }

        if (m_MusicOn && m_CurrentMusic != EMusic.e_None && !CSoundEngine.IsTrackPlaying())
        {
            MusicEnded(m_CurrentMusic);
        }
    }
    //
    public static CTooIni GetDefaultIni(string IniName = m_DefaultIni)
    {
        return new CTooIni(IniName);
    }

    /// <summary>Structure to update preference file</summary>
    public class SIniUpdate
    {
        public int SubBuild;           // [0] TennisSubBuild of this entry     YYYYMMDD
        public string Section;           // When set indicates Entry+Value is the default for the section
        public string Entry;
        public string Value;             // Null if should be eludated if default value
        public bool FromAlt;            // Change is done on the alternate ini file
    }
    public static bool UpdateIni(CTooIni pDefaultIni, SIniUpdate[] pIniUpdate, uint CurrentSubBuild, string SubBuildEntry)
    {
        int SavedSubBuild = CToo.m_Ini.GetInt("Menu", SubBuildEntry, 0);

        if (SavedSubBuild >= CurrentSubBuild)
        {
            return false;   // OnlySubBuild was already done
        }

        var Changed = false;
        string Section = null;
        string Entry = null;

        if (SavedSubBuild > 23450101)
        {
            SavedSubBuild /= 10;
        }

        for (var Case = 0; Case < pIniUpdate.Length; ++Case)
        {
            var pCase = pIniUpdate[Case];

            if (pCase.Section != null)
            {
                Section = pCase.Section;
                Entry = pCase.Entry;
            }

            if (SavedSubBuild <= pCase.SubBuild)
            {
                if (Case < (pIniUpdate.Length - 1) && pIniUpdate[Case + 1].SubBuild >= 0 && pIniUpdate[Case + 1].Section == null && 
                    SavedSubBuild <= pIniUpdate[Case + 1].SubBuild)
                {
                    continue;// There is a case with a better SubBuild that will be used
                }
                var IniValue = CToo.m_Ini.GetString(Section, Entry, null);
                if (IniValue == null || pCase.Value == null || IniValue.Equals(pCase.Value, StringComparison.OrdinalIgnoreCase))
                {
                    if (pCase.FromAlt)
                    {
                        if (IniValue == null)
                        {
                            continue;
                        }
                        if (CToo.m_Ini.m_pAlternate == null)
                        {
                            CToo.m_Ini.m_pAlternate = new CTooIni("Specifics/Ini/GameSys.ini", true, false);
                        }
                    }
                    string Val = (pCase.FromAlt ? CToo.m_Ini.m_pAlternate : pDefaultIni).GetString(Section, Entry, null);
                    CToo.m_Ini.SetValue(Section, Entry, Val ?? pCase.Value);
                    Changed = true;
                }
            }
        }

        CToo.m_Ini.SetValue("Menu", SubBuildEntry, CurrentSubBuild);
        return Changed;
    }

    /// <summary>Needed for specific preferences</summary>
    public virtual bool UpdateIni(CTooIni pDefaultIni)
    {
        return false;
    }

    public static void SetDefaultIniEntries()
    {
        if (CToo.m_Ini.m_Section.m_Count == 0)
        {
            CTooFile pTxt = CTooFile.CreateText(CTooFile.AddPath(CToo.m_Ini.m_FileName, true), true);
            pTxt.WriteString(CTooFile.ReadAllFile("Specifics/Ini/Default.ini", false));
            CTooFile.Close(ref pTxt);
            CToo.m_Ini.Open(CToo.m_Ini.m_FileName, true, false, false);
            return;
        }

        var pSave = new CTooIni("Specifics/Ini/Default.ini", true, false);
        var Changed = false;

        // Updated Saved preferences (Default Value = First Value)
        for (var S = pSave.GetLastSection(); S != null; S = S.m_Prev as CTooIni.CSection)
        {
            var pSectionToTest = CToo.m_Ini.FindSection(S.m_Name, false, true);
            for (var E = S.m_Entry; E != null; E = E.m_Next as CTooIni.CEntry)
            {
                var pEntryToTest = pSectionToTest != null ? pSectionToTest.FindEntry(E.m_Name) : null;

                if (pEntryToTest == null)
                {
                    if (E.m_Value != null)
                    {
                        CToo.m_Ini.SetValue(S.m_Name, E.m_Name, E.m_Value);
                    }
                    else
                    {
                        CToo.m_Ini.SetValue(S.m_Name, E.m_Name, E.m_Double);
                    }
                    if (pSectionToTest == null || !pSectionToTest.m_DoNotSave)
                    {
                        Changed = true;
                    }
                }
            }
        }

        Changed |= m_pCurrent.UpdateIni(pSave);

        if (Changed)
        {
            CToo.m_Ini.Save();
            CToo.m_Ini.Open(CToo.m_Ini.m_FileName, true, false, false);
        }
    }

    /// <summary>Determines sountrack structure according to "Specifics/Ini/Music.ini"</summary>
    /// <param name="Music">Music subtrack</param>
    /// <returns>Number of Tracks in Music subtrack</returns>
    public static int CountMusic(int Music, CTooIni MusicIni)
    {
        // Count Files: multiple names separated by ','
        var pMusicFoler = MusicIni.FindSection(m_pMusicMask[Music]);
        m_pMusicFile[Music] = null;

        for (var Pass = 0; Pass < 2; ++Pass)
        {
            var NbTrack = 0;
            if (pMusicFoler != null)
            {
                for (var E = pMusicFoler.m_Entry; E != null; E = E.m_Next as CTooIni.CEntry)
                {
                    if (E.m_Value != null && E.m_Value.Length > 0)
                    {
                        var Str = CToo.GetToken(E.m_Value, ',');
                        if (Pass == 1)
                        {
                            string Prefix = String.Empty;
                            var Ts = 0;
                            if (Str.Length > 0 && Str[0] == "+")
                            {
                                Ts = 1;
                                Prefix = m_pMusicMask[Music] + '/';
                            }

                            for (; Ts < Str.Length; ++Ts)
                            {
                                m_pMusicFile[Music][NbTrack++] = Prefix + Str[Ts];
                            }
                        }
                        else
                        {
                            NbTrack += Str.Length;
                            if (Str.Length > 0 && Str[0] == "+")
                            {
                                --NbTrack;
                            }
                        }
                    }
                }
            }
            if (Pass == 0)
            {
                m_pMusicFile[Music] = new string[NbTrack];
            }
        }

        if (m_pMusicFile[Music] == null)
        {
            m_pMusicFile[Music] = new string[0];
        }
        return m_pMusicFile[Music].Length;
    }

    public virtual bool NeedMouseToPlay(int Info = 0)
    {
        if (m_DemoMode == EDemoMode.e_DemoPlayBack)
        {
            return false;   // Mouse isn't needed: the Demo is running !
        }
        for (var I = 0; I < m_NbPlayer; ++I)
        {
            if (m_pInput[I] == m_pAttachedInput[(int) EInput.e_Mouse])
            {
                return true;    // Mouse is used !
            }
        }
        return false;
    }
    //
    public static bool OpenInGameMenu(string Name = "InGame", float Param1 = 0)
    {
        if (m_Menu == EMenuState.e_Unititalized)
        {
            InitMenu(0, false);
        }
        var pMenu = CMenuManagerSys.GetMenu(Name);
        if (pMenu != null)
        {
            m_Menu = EMenuState.e_Running;
            if (!m_Pause)
            {
                m_Random.SaveSeed();
            }
            pMenu.SetParamSet();
            pMenu.m_ParamSet.SetValue(0, Param1);

            pMenu.m_Flag |= CMenu.EFlag.es_InGame;
            CMenuManagerSys.SetTopMenu(pMenu);
            CMenuManagerSys.m_LastInputTime = CToo.m_SystemTime + 0.5; // Allow prematch menu repetition if no input is done since 500ms from now
            ProcessAllInput();              // BUG: We should ignore all buffered keys here
            Input.ResetInputAxes();

            return true;
        }
        return false;
    }
    //
    public static void ResetTime()
    {
        CMenuManagerSys.m_LastInputTime = CToo.m_SystemTime;
    }
    //

    public virtual void FirstTimeInit()
    {
        m_1stTimeRun = true;
        CToo.m_Ini.SetValue("3dEngine", "1stTime", false);
        CToo.m_Ini.SetValue("Intern", "1stLaunch", true);
    }
    //
    public virtual void DemoClose()
    {
    }

    public virtual bool StartGame(string Str = null, string Mode = null, bool First = true)
    {
        return true;
    }
    public virtual bool Stop(string Str = null)
    {
        return true;
    }
    public virtual bool Restart()
    {
        return true;
    }
    //

    public static string AddPathToProfile(string FileName, string SubFolder = null)
    {
        var Name = m_Profile;
        CTooFile.CreateDir(Name);
        Name += '/';
        if (SubFolder != null && SubFolder.Length > 0)
        {
            Name += SubFolder;
            CTooFile.CreateDir(Name);
            Name += '/';
        }
        Name += FileName;
        return Name;
    }
    //
    public void Dispose()
    {
        CMenuManagerSys.RestoreCfg();
        if (m_pMenuManager != null)
        {
            m_pMenuManager.Dispose();
        }
        m_pMenuManager = null;
    }
    //
    //
    public virtual void LastUninit()
    {
    }
    //---
    struct SSupportLanguage
    {
        public SystemLanguage Sys;
        public string Game;
        public string Steam;
    }
    //---
    private static readonly SSupportLanguage[] m_LangList =
{
    new SSupportLanguage() {Sys = SystemLanguage.English, Game = "English", Steam = "english"},
    new SSupportLanguage() {Sys = SystemLanguage.French, Game = "Français", Steam = "french"},
    new SSupportLanguage() {Sys = SystemLanguage.German, Game = "Deutsch", Steam = "german"},
    new SSupportLanguage() {Sys = SystemLanguage.Dutch, Game = "Nederlands", Steam = "dutch"},
    new SSupportLanguage() {Sys = SystemLanguage.Polish, Game = "Polski", Steam = "polish"},
    new SSupportLanguage() {Sys = SystemLanguage.SerboCroatian, Game = "Croatian"}, // hrvatski
    new SSupportLanguage() {Sys = SystemLanguage.Spanish, Game = "Español", Steam = "spanish"},
    new SSupportLanguage() {Sys = SystemLanguage.Italian, Game = "Italiano", Steam = "italian"},
    new SSupportLanguage() {Sys = SystemLanguage.Hungarian, Game = "Magyar", Steam = "hungarian"},
    new SSupportLanguage() {Sys = SystemLanguage.Portuguese, Game = "Português-BR", Steam = "brazilian"},
    new SSupportLanguage() {Sys = SystemLanguage.Portuguese, Game = "Português-BR", Steam = "portuguese"},
    new SSupportLanguage() {Sys = SystemLanguage.Slovak, Game = "Slovak"},
    new SSupportLanguage() {Sys = SystemLanguage.Romanian, Game = "Romanian", Steam = "romanian"},
    new SSupportLanguage() {Sys = SystemLanguage.Russian, Game = "Русский", Steam = "russian"},
    new SSupportLanguage() {Sys = SystemLanguage.ChineseSimplified, Game = "简体中文", Steam = "schinese"},
    new SSupportLanguage() {Sys = SystemLanguage.ChineseTraditional, Game = "繁體中文", Steam = "tchinese"}
};
    public static bool m_Quitted = false;

    public static string GetLangage()
    {
        var Is_Steam = m_Steam && SteamManager.Initialized;
        var Lang = CToo.m_Ini.GetString("Menu", "Language", null);
        var SteamLang = CToo.m_Ini.GetString("Menu", "SteamLang", null);
        var SteamCurrent = Is_Steam ? SteamApps.GetCurrentGameLanguage() : null;
        bool Map = !(Lang == null || Lang == "0");
        if (Map && (SteamCurrent == SteamLang || (SteamCurrent == "english" && SteamLang == null || SteamCurrent == null)))
        {
            return Lang;
        }
        if (!Map)
        {
            Lang = "English";
        }
        // Unable to check GetAvailableGameLanguages() before SetAppID() is called https://partner.steamgames.com/doc/api/ISteamApps#GetAvailableGameLanguages
        // Not supporting: japanese koreana portuguese thai
        Debug.Log($"Application.systemLanguage = {Application.systemLanguage}" + '\n');
        string NextTo = null;
        foreach (var O in m_LangList)
        {
            if (O.Sys == Application.systemLanguage)
            {
                Lang = O.Game;
            }
            if (Is_Steam && O.Steam == SteamCurrent)
            {
                NextTo = O.Game;
            }
        }
        if (NextTo != null && (NextTo != "English" || SteamCurrent != SteamLang && SteamLang != null))
        {
            CToo.m_Ini.SetValue("Menu", "SteamLang", SteamCurrent);
            Lang = NextTo;
        }
        CToo.m_Ini.SetValue("Menu", "Language", Lang);
        return Lang;
    }

    public static uint GetAccurateSubBuild(uint SubBuild)
    {
        if (SubBuild < 90001231)  // 2001 .. 2999
        { // *10 to avoid false compatitbility backward with versions that don't use long SubBuild
            SubBuild *= 10;
        }
        return SubBuild;
    }

    public static string GetBuildPlusSubBuild()
    {
        var Win = m_GameSubBuild;
        if (Win % 10 == 0 && Win > 90001231)
        {
            Win /= 10;
        }
        return Win < 90001231 ? String.Format("{0:D}-{1:D}.{2:D}.{3:D}", m_GameBuild, Win / 10000, Win / 100 % 100, Win % 100) :
            String.Format("{0:D}-{1:D}.{2:D}.{3:D}-{4:D}", m_GameBuild, Win / 100000, Win / 1000 % 100, Win / 10 % 100, Win % 10);
    }


    public static void InitMenu(double StartMs = 0.0, bool OpenMainMenu = true)
    {
        m_Menu = EMenuState.e_Unititalized;  // Reset back

        CToo.m_Ini.SetValue("Intern", "GameVersion", m_GameVersion);
        CToo.m_Ini.SetValue("Intern", "GameUnityName", m_GameUnityName);
        CToo.m_Ini.SetValue("Intern", "GameBuild", GetBuildPlusSubBuild());
        CToo.m_Ini.SetValue("NW_Intern", "LocalGameBuild", m_GameBuild);
        CToo.m_Ini.SetValue("Intern", "Trial", m_Trial);
        CToo.m_Ini.SetValue("Intern", "Mod", CTooFile.m_ModIni != null ? CTooFile.m_ModIni.GetString("Mod", "Name", "-1") : "-1");

        Debug.Log("\n=====> Menu init <=====\n");
        m_pBigFont = new CTooFontEx("HugeChars") { m_BackgroundType = CTooFont.EBackgroundType.e_Rectangle };
        CGui.SetFont(m_pBigFont);

        if (m_pMenuManager.Init(CGameSys.m_pCurrent.m_MenuPath, "None"))
        {
            if (OpenMainMenu)
            {
                m_DemoMode = EDemoMode.e_DemoOff;

                m_Menu = EMenuState.e_Running;
                CMenuManagerSys.Process();
                m_Active = true;
                bool ProfileTransfert = CToo.m_Ini.GetBool("Game", "ProfileStartUp", false);
                if (m_Steam)
                {
                    // Create the .ini of each Steam profile folder that lacks one
                    string[] Profiles = CTooFile.FindFolders("Profiles", "*");
                    foreach (string Sub in Profiles)
                    {
                        string Name = CTooFile.GetName(Sub);
                        if (!Name.Equals("Default", StringComparison.OrdinalIgnoreCase)
                            && !Name.Equals("Demos", StringComparison.OrdinalIgnoreCase))
                        {
                            string FileName = Sub + ".ini";
                            if (!CTooFile.Exist(FileName))
                            {
                                CToo.m_Ini.Save(FileName);
                            }
                        }
                    }
                }
                if (!ProfileTransfert && m_1stTimeRun && CTooFile.FindFiles(m_DataFolder + "Profiles", "*.ini").Length > 0)
                {
                    ProfileTransfert = true;
                    CToo.m_Ini.SetValue("Menu", "Adv", 1);    // => Tips1
                }
                if (ProfileTransfert)
                {
                    CMenu pProfile = CMenuManagerSys.GetMenu("Profile");
                    if (pProfile == null)
                    {
                        pProfile = CMenuManagerSys.GetMenu("Settings");
                        CToo.m_Ini.SetValue("Menu", "SettingsTab", 5); // point to 'profiles' tab
                    }
                    if (pProfile != null)
                    {
                        CMenuManagerSys.SetTopMenu(pProfile);
                    }
                    else
                    {
                        Debug.LogWarning("Warning: menu 'Profile' not found\n");
                    }
                }
                if (m_Trial && m_MaxDayTrial != -1)
                {
                    CMenu pMenu;
                    if (m_DayLeft >= 0)
                    {
                        pMenu = CMenuManagerSys.GetMenu("NagDayLeft");
                    }
                    else
                    {
                        pMenu = CMenuManagerSys.GetMenu("TrialOver");
                    }
                    if (pMenu != null)
                    {
                        CMenuManagerSys.SetTopMenu(pMenu);
                    }
                }
            }
            else
            {
                var TopMenu = CMenuManagerSys.GetMenu(CMenuManagerSys.m_MainMenu);
                m_Menu = EMenuState.e_Closed;
                if (TopMenu != null)
                {
                    TopMenu.OnEnter();
                }
            }
        }

        if (StartMs < 0.0)
        {
            CToo.m_StopWatch.Stop();
            StartMs = 0.0;
        }
        Debug.Log("CGameInit = " + (CToo.m_StopWatch.GetElapsedMs() - StartMs).ToString("f1") + "ms\n");
    }

    public virtual void Crashed()
    {
        SaveScreenshotJpg(null, true);
    }

    public virtual string GetCrashContext()
    {
        return String.Empty;
    }


    public void SaveScreenshotJpg(string FileName = null, bool ForCrashLog = false)
    {
        if (m_OnAnotherThread)
        {
            m_DoScreenShot = true;
            m_ScreenShotFileName = FileName;
            m_ScreenShotForCrashLog = ForCrashLog;
        }
        else
        {
            StartCoroutine(SaveScreenshotJpg_Asynch(FileName, ForCrashLog));
        }
    }
    //
    public IEnumerator SaveScreenshotJpg_Asynch(string FileName = null, bool ForCrashLog = false)
    {
        yield return new WaitForEndOfFrame();

        var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        yield return null;
        if (!ForCrashLog)
        {
            File.WriteAllBytes(FileName, texture.EncodeToJPG());
        }
        else
        {
            m_CrashScreenshot = texture.EncodeToJPG(90);
        }
        Destroy(texture);
    }
    //
    //
    public virtual void SetPause(bool Pause, int SendState = 1)
    {
        m_Pause = Pause;
        if (m_TimeScale != 0.0)
        {
            CMenuManagerSys.m_TimeScaleBak = m_TimeScale;
        }
        if (Pause)
        {
            m_TimeScale = 0.0f;
        }
        else if (CMenuManagerSys.m_TimeScaleBak != 0.0)
        {
            m_TimeScale = CMenuManagerSys.m_TimeScaleBak;
        }
        else if (m_TimeScale == 0.0)
        {
            m_TimeScale = 1.0f;
        }


        CSoundEngine.Pause(Pause);
    }

    // Only called when Active()
    public virtual void Update()
    {
        if (m_pNetwork != null)
        {
            CLoop.Enter(ELoop.e_Network);
            try
            {
                m_pNetwork.Process();
                bool Chat = CMenuManagerSys.m_pTopMenu != null && CMenuManagerSys.m_pTopMenu == CMenuManagerSys.GetMenu("HudChat");
                CNetworkSys.ChatInput(Chat && !CMenuManagerSys.m_EscPressed);
                if (Chat && CMenuManagerSys.m_EscPressed)
                {
                    CMenuManagerSys.MenuBack();     // Escape ends the chat
                }
                CNetworkSys.GlobalServerContact();
                CLoop.Exit(ELoop.e_Network);
            }
            catch (Exception Crash)
            {
                CLoop.Log("Crashing in Network", Crash, string.Empty);
                CLoop.Check(ELoop.e_Network, Crash);
            }
        }
        if (!m_Active)
        {
            return;
        }
        ++m_NbFrame;

        if (m_Fps.Update())
        {
            m_FpsEntry.SetValue(m_Fps.Get().ToString("f1"));
        }
        ProcessAllInput();
        CToo.Process(m_Active);
        if (CInput.GetKeyDown(EKey.e_Screenshot))
        {
            SaveScreenshotJpg(CTooFile.GetNumeratedName("Screenshot.jpg"));
        }
        if (m_Menu == EMenuState.e_Running)
        {
            if (!CMenuManagerSys.Process())
            { // Requested from CMenuManagerSys !
                m_Menu = EMenuState.e_Closed;
            }
        }
    }

    public virtual void OnPreRender()
    {
        CGui.OnPreRender();
    }

    public void OnGUI()
    {
        if (m_Menu == EMenuState.e_Running)
        {
            if (!m_pMenuManager.Render())
            {
                if (CMenuManagerSys.m_pTopMenu == null || CMenuManagerSys.RunGame())
                {
                    m_Menu = EMenuState.e_Closed;
                }
            }
        }
    }

    
    public virtual void OnApplicationFocus(bool Focus)
    {
        OnApplicationFocus(Focus, false);
    }

    public void OnApplicationFocus(bool Focus, bool ForceActive)
    {
        if (!enabled)
        {
            return;
        }

        if (Focus)
        {
            CMenuManagerSys.m_AutoReload = true;

            //Check if the timeScale has been changed by the steam overlay
            if (m_FocusLost)
            {
                UnityEngine.Time.timeScale = m_TimeScaleOnLostFocus;
            }

            m_LastUnscaledPlayTime = UnityEngine.Time.unscaledTime;
            CDataPrivacy.OnApplicationFocus();

        }
        else
        {
            if (m_Active)
            {
                m_TimeScaleOnLostFocus = UnityEngine.Time.timeScale;
                m_FocusLost = true;
                SetLastRunningTime();
            }
            //Freeze game on lost focus
            UnityEngine.Time.timeScale = 0;
        }

        m_Active = ForceActive || m_pDevMode != null && m_pDevMode.GetBool() && m_DevModeTest > 0 || Focus;
        m_HasFocus = Focus;

        Application.runInBackground = ForceActive;
        if (Focus)
        {
            CMenuManagerSys.SetSysCursor(CMenuManagerSys.m_ShowSysCursor, true);
        }
        else
        {
            Cursor.visible = !Focus;
        }
    }

    public void OnApplicationQuit()
    {
        if (!enabled)
        {
            return;
        }

        if(m_KeyboardHook != null)
        {
            m_KeyboardHook.Dispose();
            m_KeyboardHook = null;
        }

        //Make sure the game doesn't freeze on application quit
        UnityEngine.Application.runInBackground = true;

        if (m_DifficultyLevel >= 0)
        {
            CAchievements.SetStat(EAchievementStat.e_Difficulty, m_DifficultyLevel);
        }
        if (m_Difficulty3dLevel >= 0)
        {
            CAchievements.SetStat(EAchievementStat.e_Difficulty3D, m_Difficulty3dLevel);
        }
        SetLastRunningTime();

        CAchievements.StoreStats();

        CModPath pMod = CTooFile.m_ModPath != null ? CTooFile.m_ModPath.m_First as CModPath : null;
        while (pMod != null)
        {
            pMod.SaveIni();
            pMod = pMod.m_Next as CModPath;
        }

        m_Quitted = true;
        CMenuManagerSys.ExitMenu();

        Debug.Log("\n=====> Exit GameSys <=====\n");

        bool ShowPageOnExit = CToo.m_Ini.GetBool("Intern", "ShowPageOnExit", true);

        CInput.Save(CToo.m_Ini);
        CToo.m_Ini.Save();

        if (m_pIniDft != null && !m_pIniDft.Equals(CTooFile.GetName(CToo.m_Ini.m_FileName), StringComparison.OrdinalIgnoreCase))
        {
            var pIni = GetDefaultIni(m_DefaultIni);
            pIni.SetValue("Game", "ProfileStartUp", CToo.m_Ini.GetInt("Game", "ProfileStartUp", 0));
            pIni.Save();
        }

        if (m_Trial && ShowPageOnExit)
        {
            CToo.m_Ini.SetValue("Intern", "ShowPageOnExit", false);
            CToo.ShellOpen("Doc/" + CMenuManagerSys.GetTextDirect("Doc_Order") + ".html");
        }

        if (m_pNetwork != null)
        {
            CNetworkSys.Uninit();
            m_pNetwork = null;
        }
        LastUninit();
    }

    private void OnDestroy()
    {
        if (!m_Quitted)
        {
            CAchievements.SetStat(EAchievementStat.e_Difficulty, m_DifficultyLevel);
            SetLastRunningTime();
        }
    }

    public static void ResetAchievementStatic(int PrevStatVersion)
    {
        m_pCurrent.ResetAchievement(PrevStatVersion);
    }

    public virtual void ResetAchievement(int PrevStatVersion)
    {
    }

    public void SetLastRunningTime()
    {
        var Now = System.DateTime.UtcNow;                              // Minute+Hour*60+Day*(60*24)
        int Last = Now.Minute + 60 * (Now.Hour + 24 * (Now.Day + 32 * (Now.Month + 13 * Now.Year)));
        CAchievements.SetStat(EAchievementStat.e_LastRunTime, Last);
        AddPlayTime();
    }

    private static float m_LastUnscaledPlayTime = 0;
    private void AddPlayTime()
    {
#if UNITY_STANDALONE_OSX
    EAchievementStat StatID = EAchievementStat.e_PlayTimeMac;
#elif UNITY_STANDALONE_LINUX
        EAchievementStat StatID = EAchievementStat.e_PlayTimeLinux;
#elif UNITY_IOS
    EAchievementStat StatID = EAchievementStat.e_PlayTimeIOS;
#elif UNITY_ANDROID
    EAchievementStat StatID = EAchievementStat.e_PlayTimeAndroid;
#else
    EAchievementStat StatID = EAchievementStat.e_PlayTimeWin;
#endif
        CAchievements.IncreaseStat(StatID, Mathf.RoundToInt(UnityEngine.Time.unscaledTime - m_LastUnscaledPlayTime));
        m_LastUnscaledPlayTime = UnityEngine.Time.unscaledTime;
    }

    public void Exit(EStatus Value = EStatus.STATUS_OK)
    {
        CToo.Exit();
    }

    public static ESound m_BufferedSound = ESound.e_None;
    public static CMenu[] m_BufferedMenu = new CMenu[5];
    public static int PlaySound(ESound n, bool AllowDuplicate = true, int Flag = 0, int Pan = 0, int SubNum = -1, int Freq = 0, float Volume = 1.0f)
    {
        {
            if (m_OnAnotherThread)
            {
                m_BufferedSound = n;
                m_BufferSoundAllowDuplicate = AllowDuplicate;
                return -1;
            }
            string Section;
            if (n >= ESound.e_MenuSound1)
            {
                n = n - (int) ESound.e_MenuSound1;
                Section = es_FxSection;
            }
            else
            {
                Section = "Menu";
                Volume *= m_MenuVolume;
            }
            Volume *= m_FxVolume;
            return CSoundEngine.Play2D(Section, "Sound" + ((int) n + 1).ToString("D2"), null, Volume, true, Pan / 256.0f, SubNum, AllowDuplicate);
        }
    }
    //
    public static bool PlayMusic(EMusic Num, bool Loop = true)
    {
        m_CurrentMusic = Num;
        m_MusicLoop = Loop;

        if (!m_MusicOn)
        {
            // Just stop playing
            return false;
        }
        if (m_pMusicFile[(int) Num].Length == 0)
        {
            StopAllMusic();
            return false;
        }

        if (m_OnAnotherThread)
        {
            return true;
        }

        var i = CToo.GetRand(m_pMusicFile[(int) Num].Length);
        CSoundEngine.PlayTrack(m_pMusicFile[(int) Num][i], CSoundEngine.ETrackMode.e_Music, Loop);
        return true;
    }
    //
    public static void StopAllMusic()
    {
        CSoundEngine.StopAmbience();
    }
    //
    public static void MusicEnded(EMusic Num)
    {
        if (!m_MusicLoop)
        {
            PlayMusic(Num, false);
        }
    }

    /// <param name="OnConnection">Is true in two conditions:
    ///   - End of a match
    ///   - New connection to an online competition (even if AntiCheater is true !)</param>
    public virtual void BackupElo(int Elo, int NbGame, int NbGiveUp, bool AntiCheater = false, bool OnConnection = false, bool OnStart = false)
    {
    }
    //
    public static CTooIni.CEntry GetEntry(string Section, string Name, double Default = 0, bool ForWrite = true)
    {
        CTooIni.CEntry Entry = CToo.m_Ini.FindEntry(Section, Name, ForWrite);

        // Create a new entry
        if (Entry == null)
        {
            CToo.m_Ini.SetValue(Section, Name, Default);

            // Use backup instead
            if (CToo.m_Ini.m_pAlternate != null)
            {
                Entry = CToo.m_Ini.m_pAlternate.FindEntry(Section, Name, ForWrite);
                if (Entry != null && ForWrite)
                {
                    if (Entry.m_Value != null)
                    {
                        CToo.m_Ini.SetValue(Section, Name, Entry.m_Value);
                    }
                    else
                    {
                        CToo.m_Ini.SetValue(Section, Name, Entry.m_Double);
                    }
                }
            }
            Entry = CToo.m_Ini.FindEntry(Section, Name, ForWrite);

            CAssert.Check(Entry != null, string.Empty);
            if (Entry == null)
            {
                Debug.LogError(String.Format("Error: can't create new entry '{0}/{1}' in {2} !?!?!\n", Section, Name, CToo.m_Ini.m_FileName));
                Entry = new CTooIni.CEntry();
            }
        }
        return Entry;
    }
    //
    public static CIniEntry TrackEntry(string Section, string Name, float Default = 0)
    {
        var pEntry = new CIniEntry
        {
            m_pEntry = GetEntry(Section, Name, Default)
        ,
            m_pSectionName = Section
        ,
            m_pEntryName = Name
        };
        m_pTrackEntryStack.Add(pEntry);
        return pEntry;
    }

    public static void ForceTrial(bool Increment = false)   // Should increment when called once a day
    {
        var Magic = "Ke";
        var Force = CToo.m_Ini.GetInt("Menu", "ForceT", 0);
        if (!Increment)
        {
            if (Force == 0)
            {
                CToo.m_Ini.SetValue("Menu", "ForceT", 1);
            }
        }
        else
        {
            if (Force < 7)
            {
                CToo.m_Ini.SetValue("Menu", "ForceT", Force + 1);
                if (Force == 6)
                {
                    m_ForcedTrial = true;
                    CToo.m_Ini.SetValue("Menu", "ForceT", 3);
                    if (!m_Store)
                    { // Valve do not want this kind of online check
                        CToo.m_Ini.SetValue("Menu", "CheckNewVersion", true);
                        CToo.m_Ini.SetValue("Intern", "Trial", true);
                        m_Trial = true;
                        string a = string.Empty;
                        for (var i = 0; i < m_UserCode.Length; ++i)
                        {
                            a += m_UserCode[i] ^ 32;
                        }
                        Magic += "y.txt";
                        CTooTextFile Txt = CTooFile.CreateText(Magic);
                        var Eol = "\r\n";
                        Txt.WriteString(m_UserName + Eol);
                        Txt.WriteString(m_UserEmail + Eol);
                        Txt.WriteString(m_UserCode + Eol);
                        Txt.Close();
                    }
                }
            }
            else if (!m_Store)
            {
                m_Trial = true;
            }
        }
    }
    //
    static ulong IdFromTxt(string Txt, ulong Id = 0)
    {
        for (int i = 0; i < Txt.Length; ++i)
        {
            Id *= 3;
            Id += Txt[i];
        }
        return Id;
    }
    //
    public static bool ConsistencyTest(string Str, int Index, int Xor, int NbCrc = 1)
    { // Not enough consistency... anyway: bad keys are banned for multi-activation
        // Returns True if <Str> passes consistency test
        if (Str.Length < Index + NbCrc)
        {
            return false;
        }
        var Check = 0;
        for (int I = 0; I < Index; ++I)
        {
            Check = ((Check * 3) + Str[I] - '0') & 0x0fffffff;
        }

        // Get CRC string
        var Pow = 1;
        var Code = 0;
        int cc;

        for (var e = 0; e < NbCrc; ++e)
        {
            cc = Str[Index++];
            
            if (cc >= 'a') cc += -61;
            else if (cc >= 'A') cc += -55;
            else cc -= '0';

            Code += cc * Pow;
            Pow *= 62;
        }
        return ((Check ^ Xor) % Pow) == Code;
    }
    //
    public static string m_TrialCheckFile = null;

    public static bool CheckTrial(bool ForceReck = false)
    {
        if (m_TrialChecked && !ForceReck)
        {
            return m_Trial;
        }

        m_TrialChecked = true;

        var Magic = "Ke";
        m_KeyCrypt = 0;
        Magic += "y.txt";

        string StoreId = "KeyStore.txt";
        string Content = CTooFile.ReadAllFile(StoreId, false);

        if (Content == null)
        {
            Content = CTooFile.ReadAllFile(Magic, false);
        }
        m_Trial = true;

        if (Content != null && Content.Length > 0)
        {
            var Tokens = CToo.GetToken(Content.Replace("\r", String.Empty), '\n');
            m_UserName = Tokens[0];
            m_UserEmail = Tokens.Length > 1 ? Tokens[1] : String.Empty;
            m_UserCode = Tokens.Length > 2 ? Tokens[2] : String.Empty;

            if (m_UserCode.Length < 16)
            {
                m_InvalidKey = true;    // no key part below; the store checks still run
            }

            ulong CodeId;
            int NbKey = m_UserCode.Length < 16 ? 0 : m_UserCode.Length < 35 ? 1 : 2;
            CNetworkSys.m_KeyCode = m_UserCode;
            for (var K = 0; K < NbKey; ++K)
            {
                CodeId = 0;
                for (int k = 0; k < 16; ++k)
                {
                    CodeId += (ulong) (CToo.GetChar(m_UserCode, k + K * 30) - ('A' + ((k * 77) & 7))) << (k * 4);
                }

                {
                    if (m_UserName.Length == 0 || m_UserEmail.Length == 0)
                    {
                        m_KeyCrypt = 0;
                    }
                    else
                    {
                        if (m_pKeyForbidList != null)
                        {
                            for (var i = 0; i < m_pKeyForbidList.Length; i += 3)
                            {
                                var Atack = String.Empty;
                                for (var j = (m_pKeyForbidList[i + 1] == null) ? 2 : 0; j < 3; ++j)
                                {
                                    Atack += CToo.Reverse(m_pKeyForbidList[i + 2 - j]);
                                    if (j == 0) Atack += '@';
                                    else if (j == 1) Atack += '.';
                                }
                                if (m_pKeyForbidList[i + 1] == null)
                                {
                                    if (CToo.StartsWith(m_UserCode, Atack.Substring(0, 19)))
                                    {
                                        m_UserEmail = String.Empty;
                                        break;
                                    }
                                }
                                else if (Atack.Equals(m_UserEmail, StringComparison.OrdinalIgnoreCase))
                                {
                                    m_UserEmail = String.Empty;
                                    break;
                                }
                            }
                        }
                        m_KeyCrypt = IdFromTxt(m_UserEmail);
                        m_KeyCrypt = IdFromTxt(m_UserName, m_KeyCrypt);
                        m_KeyCrypt ^= 13174339019598960248ul;
                        m_KeyCrypt ^= CodeId;
                    }
                    if (m_TrialCheckFile == null)
                    {
                        SetTrial(!ConsistencyTest(m_UserCode, 19, 49, 4));

                    }
                }
            }
            if (m_TrialCheckFile != null)
            { // This feature is untested (ex: Steam_Trial)
                m_Trial = false;
                SetTrial(CTooFile.GetContent(m_TrialCheckFile, true) == null);
            }
        }
        if (m_UserEmail == "store.steampowered.com")
        {
            SetSteam();
        }
        m_Store = m_Steam || m_UserEmail == "itunesconnect.apple.com" || m_UserEmail == "www.microsoft.com/store/apps" || m_UserEmail == "www.humblebundle.com/store";
        CToo.m_Ini.SetValue("Intern", "InvalidKey", m_InvalidKey);
        return m_Trial;
    }

    public static void SetSteam(bool EarlyInit = false, uint SteamAppIdNum = 0)
    {
        if (!EarlyInit)
        {
            CToo.m_Ini.SetValue("Intern", "Shop", true);
            CToo.m_Ini.SetValue("Intern", "Steam", true);
            CToo.m_Ini.SetValue("Intern", "ShopName", "Steam");
            CNetworkSys.m_KeyCode = m_UserCode = "0steam";
            CAssert.Check(m_Steam, "SetSteam() should be called by CSteamEarlyInit first !");
        }
        else
        {
            m_SteamAppIdNum = SteamAppIdNum;
        }
        if (!m_Steam)
        {
            System.Environment.SetEnvironmentVariable("SteamAppId", m_SteamAppIdNum.ToString());

            GameObject go = new GameObject("SteamManager");
            go.AddComponent<SteamManager>();

            // Keep a handle to the CSteam object
            go.AddComponent<CSteam>();

            SteamManager.m_ThisFileNeedToBeUpdatedByCheckingForTooDoubleDotInThePreviousVersion = true;
        }
        m_Steam = true;
    }
    //
    static bool m_TrialChecked = false;
    //
    private static void SetTrial(bool Trial)
    {
        m_Trial = Trial;
        if (!Trial)
        {
            if (CToo.m_Ini.GetBool("Menu", "ForceT", false))
            {
                PlayerPrefs.DeleteKey("ObligeS");
                if (m_UserEmail.Length > 0)
                {
                    CToo.m_Ini.SetValue("Menu", "ForceT", false);
                }
                else
                {
                    ForceTrial(true);
                }
            }
            CToo.m_Ini.SetValue("Intern", "RegInfo", m_UserName + ' ' + m_UserEmail);
        }
        else
        {
            m_InvalidKey = true;
        }
    }

    //
    public static GameObject GetPrefab(string Name, EObjectType Type = EObjectType.e_Generic, bool LoadDefault = true)
    {
        var Go = Resources.Load(m_ObjectPath[(int)Type] + "Models/" + Name, typeof(GameObject)) as GameObject;

        if (Go == null && LoadDefault)
        {
            Debug.LogWarningFormat("Can't find 3D model '{0}'", Name);
            Go = Resources.Load("Models/Cube", typeof(GameObject)) as GameObject;
        }
        return Go;
    }
    //
    private static readonly string[] m_ObjectPath = {string.Empty, "Menu/", "Courts/"};
    //
    public static GameObject LoadObject(string Name, EObjectType Type = EObjectType.e_Generic)
    {
        var pGo = Instantiate(GetPrefab(Name, Type));
        DontDestroyOnLoad(pGo);
        return pGo;
    }

    //---
    public enum EObjectType { e_Generic, e_Menu, e_Court };
    public class CIniEntry : CChainElement
    {
        public string m_pSectionName;
        public string m_pEntryName;
        public CTooIni.CEntry m_pEntry;

        public CIniEntry()
        {
            m_pEntry = null;
        }

        public double GetValue()
        {
            if (m_pEntry == null)
            {
                return 0;
            }
            return m_pEntry.GetValue();
        }
        public float GetFloat()
        {
            if (m_pEntry == null)
            {
                return 0;
            }
            return m_pEntry.GetFloat();
        }
        public int GetInt()
        {
            if (m_pEntry == null)
            {
                return 0;
            }
            return m_pEntry.GetInt();
        }
        public bool GetBool()
        {
            if (m_pEntry == null)
            {
                return false;
            }
            return m_pEntry.GetBool();
        }
        public string GetString()
        {
            if (m_pEntry == null)
            {
                return string.Empty;
            }
            return m_pEntry.GetString(string.Empty);
        }

        public void SetValue(double d)
        {
            if (m_pEntry != null)
            {
                m_pEntry.SetValue(d);
            }
        }
        public void SetValue(bool b)
        {
            if (m_pEntry != null)
            {
                m_pEntry.SetValue(b);
            }
        }
        public void SetValue(string Str)
        {
            if (m_pEntry != null)
            {
                m_pEntry.SetValue(Str);
            }
        }
    }

    private enum EWindowMode { e_ExclusiveFullScreen, e_Windowed, e_FullScreenWindow };

    private enum EKeyboardHookState { e_NotTested, e_Ok, e_Crashed };
} // class CGameSys : MonoBehaviour
