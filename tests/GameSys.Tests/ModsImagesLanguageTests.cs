using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ModsImagesLanguageTests
{
    static string UserDir(string Name)
    {
        // The class name prefixes each folder, so other test classes never share it.
        return Path.Combine(Path.GetTempPath(), "GameSysTests", "ModsImagesLanguage" + Name);
    }

    static void OpenSettings()
    {
        CTestGame.Press(KeyCode.Return);                  // closes the trial notice
        CTestGame.Press(KeyCode.Return);                  // Settings
    }

    [Fact]
    public void ModFolderTextAndIniValueReplaceTheShippedOnes()
    {
        CTestGame.Boot(UserDir("Mods"),
            "Mods.ini", "[Mod]\r\nBasePath = Mods\r\nLoad = A,B\r\n",
            "Mods/A/Text/lang_English_Mod.Txt", "MenuSettings Options A\nMenuQuit Leave\n",
            "Mods/B/Text/lang_English_Mod.Txt", "MenuSettings Options B\n",
            "Mods/A/Ini/Images_Mod.ini", "[Menu/SettingsBg]\r\nRgbGen = Fixed 0xFFFF0000\r\nAlphaGen = Fixed 0.5\r\n",
            "Mods/B/Ini/Images_Mod.ini", "[Menu/SettingsBg]\r\nRgbGen = Fixed 0xFF00FF00\r\n");
        Assert.True(CGameSys.m_Modded);         // with the trial: no network
        // Closes the trial notice.
        CTestGame.Press(KeyCode.Return);
        var Screen = CTestGame.Screen();
        // Both mods hold MenuSettings, and B is listed after A.
        Assert.Contains(" Options B", Screen);  // the last listed mod wins
        // B has no MenuQuit, so A's text stays: texts are replaced one entry at a time.
        Assert.Contains(" Leave", Screen);
        CTestGame.Press(KeyCode.Return);
        // B's RgbGen replaces A's red, while A's AlphaGen 0.5 stays because B sets none. 0 1 0 0.5
        // is the result.
        Assert.Equal(new Color(0f, 1f, 0f, 0.5f), GUI.DrawnImages[0].Color);     // the background's colour: B's over A's
    }

    // Mods.ini written with its defaults; modding off and a named folder that no mod folder holds don't throw;
    // a listed folder searched before the others; mod file names keep their case.
    [Fact]
    public void ModPathsRulesAndErrorPaths()
    {
        CTestGame.Boot(UserDir("ModRules"));
        // Boot writes Mods.ini with Load = <All>.
        Assert.Equal("<All>", new CTooIni("Mods.ini").GetString("Mod", "Load", null));
        CTooFile.m_ModPath = null;              // -ModsIni #None#
        // With no mod path only the shipped files listed are found.
        Assert.Equal(new[] { "Main.menu" }, CTooFile.FindFiles("Menu/", "*.menu", true, false, new[] { "Main.menu" }));

        var User = Application.persistentDataPath;
        File.WriteAllText(Path.Combine(User, "Mods.ini"), "[Mod]\r\nLoad = Gone\r\n");
        // A Load naming a folder that doesn't exist reads without throwing.
        CTooFile.InitModding();
        Directory.CreateDirectory(Path.Combine(User, "Mods/A/Menu"));
        Directory.CreateDirectory(Path.Combine(User, "Mods/B/Menu"));
        File.WriteAllText(Path.Combine(User, "Mods/A/Menu/Extra.menu"), "// A\n");
        File.WriteAllText(Path.Combine(User, "Mods/B/Menu/Extra.menu"), "// B\n");
        // A is listed after <All>, yet it is searched first.
        File.WriteAllText(Path.Combine(User, "Mods.ini"), "[Mod]\r\nLoad = <All>,A\r\n");
        CTooFile.InitModding();
        // Extra.menu is in both mod folders but is found once.
        Assert.Equal(new[] { "Main.menu", "Extra.menu" }, CTooFile.FindFiles("Menu/", "*.menu", true, false, new[] { "Main.menu" }));
        // The copy found is A's, not B's.
        Assert.Equal("// A", CTooFile.ReadAllFile("Menu/Extra.menu").Trim());
    }

    [Fact]
    public void MenuBackgroundWaveAndTextureMatrixFollowTheClock()
    {
        string Images = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Ini", "Images.ini"));
        CTestGame.Boot(UserDir("Images"), "Ini/Images.ini", Images.Replace("Rotate 90", "Rotate 90;"));  // an empty last TcMod does nothing
        OpenSettings();
        var First = GUI.DrawnImages[0].Color;
        // 30 frames move the clock, so the wave gives another green.
        CTestGame.Frames(30);
        Assert.NotEqual(First.g, GUI.DrawnImages[0].Color.g);

        CImage Image = CImage.Get("Menu/SettingsBg");
        Color[] Grey = new Color[2], Second = new Color[2];
        Matrix4x4[] Tc = new Matrix4x4[2];
        for (var T = 0; T < 2; T++)
        {
            // The clock is set by hand, so each stage is read at exactly 0 s and 1 s.
            CToo.m_Time = T;
            Grey[T] = Color.white;
            // SetStage writes the first stage's colour into the one passed. The second stage's
            // colour goes to _Color2 in the material.
            Image.SetStage(ref Grey[T]);
            Second[T] = Image.m_Material.GetColor(Shader.PropertyToID("_Color2"));
            Tc[T] = Image.m_Material.GetMatrix("_TextureMatrix");
        }
        // The image taken by Get is given back.
        Image.Release();
        // RgbGen = Wave Sin 0.5 0.5 0 0.25: 0.5 at 0 s, 0.75 at 1 s; AlphaGen2 = Wave Triangle 0.2 0.2 0 0.5: 0.2, then 0.4
        Assert.Equal(new[] { 0.5f, 0.75f, 0.2f, 0.4f }, new[] { Grey[0].g, Grey[1].g, Second[0].a, Second[1].a }.Select(V => Mathf.Round(V * 1000) / 1000));
        // TcMod = Scroll 0.1 0; Rotate 90: identity at 0 s, at 1 s a quarter turn after a 0.1 scroll; stage 2 (no TcMod): identity
        Assert.Equal(new[] { 1f, 0f, 0f, 1f, 0f }, new[] { Tc[0].m00, Tc[0].m01, Tc[0].m03, Tc[0].m11, Tc[0].m13 });
        // Rounded to thousandths, so float error in the quarter turn's sine and cosine compares
        // equal.
        Assert.Equal(new[] { 0f, 1f, -1f, -0.1f, 1f, 1f }, new[] { Tc[1].m00, Tc[1].m01, Tc[1].m10, Tc[1].m13, Tc[1].m20, Tc[1].m31 }.Select(V => Mathf.Round(V * 1000) / 1000));
    }

    [Fact]
    public void SecondLanguageFileChangesTheMenuTextsUntilEnglishIsChosen()
    {
        CTestGame.Boot(UserDir("Language"),
            "MyGame.ini", "[Menu]\r\nLanguage = Français\r\n",
            "Text/lang_Français.Txt", "MainTitle Menu principal\nMenuSettings Réglages\nSetLanguage Langue\n");
        // Language = Français in MyGame.ini picks lang_Français.Txt at boot.
        Assert.Contains(" Menu principal", CTestGame.Screen());
        OpenSettings();
        Assert.Contains(" Réglages", CTestGame.Screen());
        CTestGame.Focus("Language");
        CTestGame.Press(KeyCode.Return);                  // the next language offered, English
        var Screen = CTestGame.Screen();
        Assert.Contains(" Settings", Screen);
        // The language item's value is now drawn in English.
        Assert.Contains("320 660 English", Screen);
        Assert.Equal("English", CToo.m_Ini.GetString("Menu", "Language", null));
    }

    [Fact]
    public void LanguageFormsReferencesAndAlternates()
    {
        CTestGame.Boot(UserDir("Forms"),
            "Text/lang_Test.Txt", "// a second language\nMenuQuit Quitter\nMenuBack Retour[:|née] ici\n"
            + "MenuSettings Voir [>MenuQuit] et [>NoSuchCode]\nMenuProfile_F Profil\n#Alternate 1\nMenuQuit Sortir\n");
        // Form 0 of "Retour[:|née] ici" leaves out the alternate, giving "Retour ici". Form 1 adds
        // "née", giving "Retournée ici".
        CMenuSys.ParseLanguageFile("Text", "Test", 0);
        Assert.Equal("Retour ici", CMenuSys.GetText("MenuBack", true, 0));
        Assert.Equal("Retournée ici", CMenuSys.GetText("MenuBack", true, 1));
        // [>Code] puts in another code's text. A code with no text stays as its name.
        Assert.Equal("Voir Quitter et NoSuchCode", CMenuSys.GetText("MenuSettings"));
        // The _F suffix marks the text feminine, stored under the code without the suffix.
        Assert.True(CMenuSys.GetCodeText("MenuProfile").m_Feminine);
        Assert.Equal("Main menu", CMenuSys.GetText("MainTitle"));  // not translated: English
        CMenuSys.ParseLanguageFile("Text", "Test", 1);
        // Under #Alternate 1, MenuQuit becomes Sortir, and the reference in MenuSettings follows
        // it.
        Assert.Equal("Voir Sortir et NoSuchCode", CMenuSys.GetText("MenuSettings"));
    }

    [Fact]
    public void DisplaySettingsReachScreenAndQuality()
    {
        CTestGame.Boot(UserDir("Display"));
        OpenSettings();
        CTestGame.Focus("Window");
        CTestGame.Press(KeyCode.Return);                  // Display: Window -> Full screen
        Assert.True(UnityEngine.Screen.fullScreen);
        CTestGame.Focus("Resolution");
        CTestGame.Press(KeyCode.Return);                  // Resolution: from 1280x720, the next size of Screen.resolutions
        Assert.Equal(1920, UnityEngine.Screen.width);
        Assert.Contains(" 1920x1080", CTestGame.Screen());
        CTestGame.Focus("Quality");
        CTestGame.Press(KeyCode.Return);                  // Quality: Fantastic -> Fastest
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        CTestGame.Focus("VSync");
        CTestGame.Press(KeyCode.Return);                  // Vertical sync: On -> Off
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Contains(" Fastest", CTestGame.Screen());

        LicenceTests.Restart();                           // the next start finds the screen and the quality again
        Assert.Equal((1920, 1080, true, 0), (UnityEngine.Screen.width, UnityEngine.Screen.height, UnityEngine.Screen.fullScreen, QualitySettings.GetQualityLevel()));
        // The saved values behind that start: width 1920, Window 0 for full screen, and quality 0.
        Assert.Equal("1920 0 0", CToo.m_Ini.GetString("Display", "Width", "") + " " + CToo.m_Ini.GetString("Display", "Window", "") + " " + CToo.m_Ini.GetString("3dEngine", "Quality", ""));
    }

    // Settings loads its scene, shows its Title's 3D object while open, and Back, focused, pulses the scene object it names.
    [Fact]
    public void MenuSceneObject3dAndLinkedObjectHighlight()
    {
        CTestGame.Boot(UserDir("Menu3d"));
        // Found while the main menu is up, before Settings opens.
        var Linked = GameObject.Find("Background3D").GetComponent<MeshRenderer>();
        OpenSettings();
        // Two frames for the scene to load.
        CTestGame.Frames(2);
        Assert.Equal("SettingsScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("Gear").GetComponent<CMenuObject3d>());
        Assert.True(CGameSys.m_pCurrent.m_CameraMenu3D.pixelRect.width > 0);
        CTestGame.Focus("Back");
        // The red of the linked object, sampled over 20 frames.
        var Pulse = Enumerable.Range(0, 20).Select(I => { CTestGame.Frames(1); return Linked.material.color.r; }).ToArray();
        Assert.True(Pulse.Min() < 0.9f && Pulse.Max() > Pulse.Min());
        CTestGame.Press(KeyCode.Escape);
        Assert.Null(GameObject.Find("Gear"));   // hidden with its menu
        // Red returns to 1 once Back no longer has the focus.
        Assert.Equal(1f, Linked.material.color.r);
    }

    [Fact]
    public void FocusLostFreezesTimeAndRegainedRestoresIt()
    {
        CTestGame.Boot(UserDir("AppFocus"));
        Time.timeScale = 0.5f;                  // as a game running under the menus would have it
        PlayerLoop.SetFocus(false);
        Assert.Equal(0f, Time.timeScale);
        double MenuTime = CToo.m_Time;
        float GameTime = Time.time;
        CTestGame.Frames(10);
        Assert.Equal(MenuTime, CToo.m_Time);
        // For 10 frames without focus, neither the menu clock nor the game clock moves.
        Assert.Equal(GameTime, Time.time);
        PlayerLoop.SetFocus(true);
        // The scale from before the focus left comes back, not 1.
        Assert.Equal(0.5f, Time.timeScale);
        CTestGame.Frames(2);
        Assert.True(CToo.m_Time > MenuTime);
    }

    [Fact]
    public void ScreenshotKeyWritesAJpgFileAndACrashKeepsOne()
    {
        CTestGame.Boot(UserDir("Screenshot"));
        CTestGame.Press(KeyCode.F12);
        // The first shot is numbered 001.
        var Bytes = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "Screenshot001.jpg"));
        // Every JPEG file starts with the bytes FF D8.
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, Bytes.Take(2));
        CLoop.NeedToSendReport();               // a crash: the screenshot is kept for the report
        CTestGame.Frames(2);
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, CGameSys.m_CrashScreenshot.Take(2));
    }
}
