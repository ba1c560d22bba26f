using System.IO;
using UnityEngine;
using Xunit;

public class ModsImagesLanguageTests
{
    static string NewUser()
    {
        PlayerLoop.Reset();
        string Dir = Path.Combine(Path.GetTempPath(), "mil_" + System.Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = Dir;
        CTooFile.m_ModPath = null;
        CTooFile.m_AllMod = null;
        CTooFile.m_ModIni = null;
        return Dir;
    }

    static void Write(string Dir, string Name, string Text)
    {
        Name = Path.Combine(Dir, Name);
        Directory.CreateDirectory(Path.GetDirectoryName(Name));
        File.WriteAllText(Name, Text);
    }

    [Fact]
    public void ModsOverlayFilesIniAndTextsLastListedFirst()
    {
        string User = NewUser();
        Assert.Null(CTooFile.InitModding());                    // no Mods.ini: written with its defaults
        Assert.Equal("<All>", new CTooIni("Mods.ini").GetString("Mod", "Load", null));

        Write(User, "Mods/A/Specifics/Ini/GameSys_Mod.ini", "[Game]\r\nMaxPlayers = 3\r\nLogGamePlay = 1\r\n");
        Write(User, "Mods/B/Specifics/Ini/GameSys_Mod.ini", "[Game]\r\nMaxPlayers = 4\r\n");
        Write(User, "Mods/A/Text/lang_English_Mod.Txt", "MenuQuit Leave A\nMenuBack Back A\n");
        Write(User, "Mods/B/Text/lang_English_Mod.Txt", "MenuQuit Leave B\n");
        Write(User, "Mods/A/Menu/Extra.menu", "item X\n");
        Write(User, "Mods.ini", "[Mod]\r\nBasePath = Mods\r\nLoad = A,B\r\nProfile = Modded\r\n");
        Assert.Equal("Modded", CTooFile.InitModding());

        var Ini = new CTooIni("Specifics/Ini/GameSys.ini");     // shipped, then A's, then B's on top
        Assert.Equal(4, Ini.GetInt("Game", "MaxPlayers", 0));
        Assert.Equal(1, Ini.GetInt("Game", "LogGamePlay", 0));
        Assert.Equal(30, Ini.GetInt("Game", "FrameBySecond", 0));
        CToo.m_Ini = new CTooIni();
        CGameSys.m_pDevMode = new CGameSys.CIniEntry();
        CMenuSys.ParseLanguageFile("Text", "English", 0);
        Assert.Equal("Leave B", CMenuSys.GetText("MenuQuit"));
        Assert.Equal("Back A", CMenuSys.GetText("MenuBack"));
        Assert.Equal("Settings", CMenuSys.GetText("MenuSettings"));
        string[] Menus = CTooFile.FindFiles("Menu/", "*.menu", true, false, new[] { "Main.menu" });
        Assert.Equal(new[] { "Main.menu", "Extra.menu" }, Menus);   // the names keep their case
        Assert.NotNull(CTooFile.Open("Menu/" + Menus[1]));

        Directory.Delete(Path.Combine(User, "Mods"), true);     // a named folder, no mod folder at all
        Write(User, "Mods.ini", "[Mod]\r\nLoad = Gone\r\n");
        CTooFile.InitModding();
        CTooFile.m_ModPath = null;                              // modding off (-ModsIni #None#)
        Assert.Equal(new[] { "main.menu" }, CTooFile.FindFiles("Menu/", "*.menu", true, false, new[] { "main.menu" }));
    }

    [Fact]
    public void ImageColourAndTextureMatrixFollowTheClock()
    {
        NewUser();
        CImage.StaticInit();
        CImage Image = CImage.Get("Menu/SettingsBg");
        Assert.NotNull(Image.m_Material);                       // two stages: the auto material OpaqueBlend
        Color[] Grey = new Color[2], Second = new Color[2];
        Matrix4x4[] Tc = new Matrix4x4[2];
        for (int T = 0; T < 2; T++)
        {
            CToo.m_Time = T;
            Grey[T] = Color.white;
            Image.SetStage(ref Grey[T]);
            Second[T] = Image.m_Material.GetColor(Shader.PropertyToID("_Color2"));
            Tc[T] = Image.m_Material.GetMatrix("_TextureMatrix");
        }
        // RgbGen = Wave Sin 0.5 0.5 0 0.25: 0.5 at 0 s, 0.75 at 1 s; AlphaGen2 = Wave Triangle 0.2 0.2 0 0.5: 0.2, then 0.4
        Assert.Equal(0.5f, Grey[0].g, 3);
        Assert.Equal(0.75f, Grey[1].g, 3);
        Assert.Equal(0.2f, Second[0].a, 3);
        Assert.Equal(0.4f, Second[1].a, 3);
        // TcMod = Scroll 0.1 0; Rotate 90: identity at 0 s; at 1 s a quarter turn after a 0.1 scroll
        Assert.Equal(new[] { 1f, 0f, 0f, 1f, 0f }, new[] { Tc[0].m00, Tc[0].m01, Tc[0].m03, Tc[0].m11, Tc[0].m13 });
        Assert.Equal(0f, Tc[1].m00, 4);
        Assert.Equal(1f, Tc[1].m01, 4);
        Assert.Equal(-1f, Tc[1].m10, 4);
        Assert.Equal(-0.1f, Tc[1].m13, 4);
        Assert.Equal(1f, Tc[1].m20, 4);                         // stage 2 has no TcMod: its rows stay identity
    }

    [Fact]
    public void LanguageFormsReferencesAlternatesAndBackToEnglish()
    {
        string User = NewUser();
        CToo.m_Ini = new CTooIni();
        CGameSys.m_pDevMode = new CGameSys.CIniEntry();
        Write(User, "Text/lang_Test.Txt", "// a second language\nMenuQuit Quitter\nMenuBack Retour[:|née] ici\n"
            + "MenuSettings Voir [>MenuQuit] et [>NoSuchCode]\nMenuProfile_F Profil\n#Alternate 1\nMenuQuit Sortir\n");
        CMenuSys.ParseLanguageFile("Text", "Test", 0);
        Assert.Equal("Retour ici", CMenuSys.GetText("MenuBack", true, 0));
        Assert.Equal("Retournée ici", CMenuSys.GetText("MenuBack", true, 1));
        Assert.Equal("Voir Quitter et NoSuchCode", CMenuSys.GetText("MenuSettings"));
        Assert.True(CMenuSys.GetCodeText("MenuProfile").m_Feminine);
        Assert.Equal("Main menu", CMenuSys.GetText("MainTitle"));  // not translated: English

        CMenuSys.ParseLanguageFile("Text", "Test", 1);
        Assert.Equal("Voir Sortir et NoSuchCode", CMenuSys.GetText("MenuSettings"));
        CMenuSys.ParseLanguageFile("Text", "English", 0);
        Assert.Equal("Quit", CMenuSys.GetText("MenuQuit"));
        Assert.Equal("Settings", CMenuSys.GetText("MenuSettings"));
    }
}
