using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LicenceTests
{
    // A start of the player in a fresh user folder holding Files (name, content), which the start
    // reads (CTestGame.Boot would empty the folder first). Returns the user folder.
    internal static string Start(params (string Name, string Text)[] Files)
    {
        PlayerLoop.Quit();      // a game left running saves in its own folder
        var User = Path.Combine(Path.GetTempPath(), "GameSysTests", Guid.NewGuid().ToString("N"));
        foreach (var (Name, Text) in Files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(User, Name)));
            File.WriteAllText(Path.Combine(User, Name), Text);
        }
        Application.persistentDataPath = User;
        Restart();
        return User;
    }

    // The running game quits (its quit messages save), then the player starts again in the same
    // user folder, with the statics put back as CTestGame.Boot does (then Set sets some).
    internal static void Restart(Action Set = null)
    {
        var User = Application.persistentDataPath;
        PlayerLoop.Quit();
        PlayerLoop.Reset();
        CTestGame.ResetStatics();
        Application.persistentDataPath = User;
        Set?.Invoke();
        CTestGame.StartScene(9);
    }

    // The item's action, as a click on it does, then frames until the ini entry leaves Waiting.
    static int Ask(string Item, string Result, int Waiting)
    {
        var Register = CMenuManagerSys.GetMenu("Register");
        CMenuManagerSys.SetTopMenu(Register);
        CMenuManagerSys.DoAction(Register.GetItem(Item));
        for (var I = 0; I < 500 && CToo.m_Ini.GetInt("Intern", Result, Waiting) == Waiting; ++I)
        {
            System.Threading.Thread.Sleep(10);
            PlayerLoop.RunFrame();
        }
        CTestGame.Frames(2);
        return CToo.m_Ini.GetInt("Intern", Result, Waiting);
    }

    static bool Shown(string Text)
    {
        return GUI.DrawnTexts.Any(T => T.Text == Text);
    }

    [Theory]
    [InlineData(null, CMenuManagerSys.ERegisterResult.e_NoKeyFile)]
    [InlineData("Name\r\nname@mail.example\r\nABCD1234", CMenuManagerSys.ERegisterResult.e_FailedKey)]               // short code
    [InlineData("Name\r\nname@mail.example\r\nABCDEFGHIJKLMNOPQRST", CMenuManagerSys.ERegisterResult.e_FailedKey)]   // too short for the consistency test
    [InlineData("Name\r\nname@mail.example\r\nABCDEFGHIJKLMNOPQRSTUVWXYZ0123", CMenuManagerSys.ERegisterResult.e_FailedKey)]
    public void EveryKeyFileHereLeavesTheTrial(string Key, CMenuManagerSys.ERegisterResult Expected)
    {
        string User;
        if (Key != null)
        {
            Assert.False(CGameSys.ConsistencyTest(Key.Split('\n')[2], 19, 49, 4));
            User = Start(("Key.txt", Key));
        }
        else
        {
            User = Start();
        }
        Assert.True(CGameSys.m_Trial);
        Assert.Equal(Key != null, CGameSys.m_InvalidKey);
        Assert.Equal(Key != null, CToo.m_Ini.GetBool("Intern", "InvalidKey", false));
        Assert.Equal(Expected, CMenuManagerSys.CheckTrial());   // the menus' checktrial action
        Assert.True(CGameSys.m_Trial);

        CToo.m_Ini.SetValue("Intern", "CdKey", "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123");     // Register's Key field, then Check the key
        Assert.Equal((int) CMenuManagerSys.ERegisterResult.e_FailedKey, Ask("CheckKey", "KeyResult", -1));
        Assert.StartsWith(Key != null ? "Name\r\nname@mail.example\r\n" : "\r\n\r\n", File.ReadAllText(Path.Combine(User, "Key.txt")));
        Assert.True(CGameSys.m_Trial);
    }

    [Fact]
    public void InTrialEachMenuHasTheUpsell()
    {
        Start();
        PlayerLoop.RunFrame();
        Assert.True(Shown("This is the trial version."));      // NagDayLeft over the main menu
        Assert.True(Shown("Get the full version"));
        foreach (var Name in new[] { "Main", "Settings", "Controls", "Profile", "Network", "Sound" })
        {
            Assert.NotNull(CMenuManagerSys.GetMenu(Name).GetItem("GetFullVersion"));
        }
    }

    [Fact]
    public void TheLicenceServerRefusesRegistrationAndFindsTheBuildUpToDate()
    {
        var Server = new LicenceServer(0);
        try
        {
            var User = Start();
            CToo.m_Ini.SetValue("Menu", "WebsiteHost", "localhost:" + Server.Port);
            Assert.Equal((int) CMenuManagerSys.ERegisterResult.e_WrongID, Ask("Send", "RegResult", 4));
            Assert.True(Shown("The key server refused: no key for this id. This stays a trial version."));
            Assert.False(File.Exists(Path.Combine(User, "Key.txt")));
            Assert.True(CGameSys.m_Trial);

            Assert.Equal((int) CMenuManagerSys.ECheckBuildResult.e_UpToDate, Ask("CheckBuild", "BuildResult", 2));
            Assert.True(Shown("This build is up to date."));
            Assert.True(CGameSys.m_Trial);
        }
        finally
        {
            Server.Stop();
        }
    }
}
