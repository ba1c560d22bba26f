using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests
{
    static string UserDir(string Name)
    {
        return Path.Combine(Path.GetTempPath(), "GameSysTests", Name);
    }

    // The y of the drawn selection mark, as `screen` prints it.
    static string FocusY()
    {
        return CTestGame.Screen().Split('\n').Single(L => L.EndsWith(" ▶")).Split(' ')[0];
    }

    [Fact]
    public void BootShowsMainMenuUnderTrialNotice()
    {
        CTestGame.Boot(UserDir("Boot"));
        var Screen = CTestGame.Screen();
        Assert.Contains(" Main menu", Screen);
        Assert.Contains(" Settings", Screen);
        Assert.Contains(" This is the trial version.", Screen);
    }

    // Turning the music on at boot restarts the last music: there is none yet, the menu then starts its own.
    [Fact]
    public void BootAsksForNoGameMusic()
    {
        var Log = new StringWriter();
        var Error = System.Console.Error;
        System.Console.SetError(Log);
        CTestGame.Boot(UserDir("Music"));
        System.Console.SetError(Error);
        Assert.DoesNotContain("music 'Game/", Log.ToString());
        Assert.Contains("music 'Menu/", Log.ToString());
    }

    [Fact]
    public void ArrowsMoveTheFocus()
    {
        CTestGame.Boot(UserDir("Focus"));
        CTestGame.Press(KeyCode.Return);                  // closes the trial notice
        Assert.DoesNotContain("trial", CTestGame.Screen());
        var First = FocusY();
        CTestGame.Press(KeyCode.DownArrow);
        Assert.NotEqual(First, FocusY());
        CTestGame.Press(KeyCode.UpArrow);
        Assert.Equal(First, FocusY());
    }

    // The joystick's default MenuAction is "Button 1", its first button (the key config menu counts from 1).
    [Fact]
    public void JoystickFirstButtonIsMenuAction()
    {
        CTestGame.Boot(UserDir("Joystick"));
        CTestGame.Press(KeyCode.Joystick1Button0);
        Assert.DoesNotContain("trial", CTestGame.Screen());
        Assert.Contains(" Main menu", CTestGame.Screen());
    }

    [Fact]
    public void EscapeOnMainQuitsAndSavesTheProfileIni()
    {
        var Dir = UserDir("Quit");
        CTestGame.Boot(Dir);
        CTestGame.Press(KeyCode.Escape);                  // closes the trial notice
        Assert.False(PlayerLoop.QuitRequested);
        CTestGame.Press(KeyCode.Escape);                  // backs out of Main: the game exits
        Assert.True(PlayerLoop.QuitRequested);
        File.Delete(Path.Combine(Dir, "MyGame.ini"));
        PlayerLoop.Quit();
        Assert.Contains("DataFolder", File.ReadAllText(Path.Combine(Dir, "MyGame.ini")));
    }
}
