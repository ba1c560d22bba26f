using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// The menu actions as the player meets them: each group of actions reached from the main
// menu with keys, through the player loop (Return opens, arrows move, x/c lower/raise a slider).
public class MenuActionsTests
{
    static string Boot(string Name, params string[] Files)
    {
        var Dir = Path.Combine(Path.GetTempPath(), "GameSysTests", Name);
        CTestGame.Boot(Dir, Files);
        CTestGame.Press(KeyCode.Return);    // closes the trial notice
        return Dir;
    }

    static void Open(string Name)
    {
        CTestGame.Focus(Name);
        CTestGame.Press(KeyCode.Return);
    }

    static string Ini(string Section, string Entry)
    {
        return CToo.m_Ini.GetString(Section, Entry, "?");
    }

    [Fact]
    public void SliderWaitsForApplyAndCancelPutsItBack()
    {
        var Dir = Boot("MenuSlider");
        Open("Settings");
        CTestGame.Focus("MouseSpeed");
        CTestGame.Press(KeyCode.C, 2);
        Assert.Equal("1.5", Ini("Controller", "MouseSensibility"));
        Assert.Contains("360 660 1.5\n", CTestGame.Screen());
        Assert.Contains(" Apply\n", CTestGame.Screen());
        Open("Cancel");
        Assert.Equal("1", Ini("Controller", "MouseSensibility"));
        Assert.Contains("360 660 1\n", CTestGame.Screen());
        Assert.DoesNotContain(" Apply\n", CTestGame.Screen());

        CTestGame.Focus("MouseSpeed");
        CTestGame.Press(KeyCode.C);
        Open("Apply");
        Assert.Equal(1.25f, CGameSys.m_MouseSens);
        Assert.Matches(@"MouseSensibility\s*=\s*1.25", File.ReadAllText(Path.Combine(Dir, "MyGame.ini")));
        CTestGame.Focus("MouseSpeed");
        CTestGame.Press(KeyCode.C);
        Open("Back");           // leaving drops what wasn't applied
        Assert.Same(CMenuManagerSys.GetMenu("Main"), CMenuManagerSys.m_pTopMenu);
        Assert.Equal("1.25", Ini("Controller", "MouseSensibility"));
    }

    [Fact]
    public void SettingsToggleCycleAndClamp()
    {
        Boot("MenuSettings");
        Open("Settings");
        Open("Window");
        Assert.Equal("0", Ini("Display", "Window"));
        Assert.Contains(" Full screen\n", CTestGame.Screen());
        Open("MaxFps");         // 60 steps through the listed numbers
        CTestGame.Press(KeyCode.Return);
        Assert.Equal("144", Ini("3dEngine", "MaxFps"));
        CTestGame.Press(KeyCode.Return);    // past the last number: back to the first
        Assert.Equal("30", Ini("3dEngine", "MaxFps"));
        Open("Language");       // English, then Français (no lang_Français.Txt: the texts stay English)
        CTestGame.Press(KeyCode.Return);    // past the last language: back to the first
        Assert.Equal("English", Ini("Menu", "Language"));
        CTestGame.Press(KeyCode.Escape);

        Open("Controls");
        CTestGame.Focus("DeadZone");
        CTestGame.Press(KeyCode.C, 12);     // 0.5 up to 1 in steps of 0.05, then held at 0.95
        Assert.Equal("0.95", Ini("Menu", "JoyDeadZone"));
    }

    [Fact]
    public void TypedNameMakesProfileSwitchAndDeleteAfterConfirm()
    {
        var Dir = Boot("MenuProfile");
        var Bob = Path.Combine(Dir, "Profiles", "Bob.ini");
        Open("Profile");
        Open("Name");
        Input.SetInputString("Al");
        CTestGame.Frames(1);
        CTestGame.Press(KeyCode.Escape);    // cancels: nothing changes
        Assert.Equal("-1", Ini("Intern", "EditResult"));
        Assert.Equal("Default", Ini("Game", "Profile"));

        Open("Name");
        Thread.Sleep(600);      // Return ends the entry only 0.5 s after it opened
        Input.SetInputString("Bob");
        CTestGame.Frames(1);
        CTestGame.Press(KeyCode.Return);
        Assert.Equal("Bob", Ini("Game", "Profile"));
        Assert.True(File.Exists(Bob));
        Assert.Contains("260 660 Bob\n", CTestGame.Screen());

        Open("Switch");
        Assert.Equal("Default", Ini("Game", "Profile"));
        CTestGame.Press(KeyCode.Return);
        Assert.Equal("Bob", Ini("Game", "Profile"));

        Open("Delete");
        Assert.Contains(" Delete this profile?\n", CTestGame.Screen());
        CTestGame.Press(KeyCode.Return);    // No has the focus
        Assert.True(File.Exists(Bob));
        Open("Delete");
        CTestGame.Press(KeyCode.LeftArrow);
        CTestGame.Press(KeyCode.Escape);    // leaves as No does, on Yes too
        Assert.True(File.Exists(Bob));
        Open("Delete");
        CTestGame.Press(KeyCode.LeftArrow);
        CTestGame.Press(KeyCode.Return);    // Yes
        Assert.False(File.Exists(Bob));
        Assert.Equal("Default", Ini("Game", "Profile"));
    }

    [Fact]
    public void KeyAndJoystickBindingStoredAndUsedByTheMenus()
    {
        var Dir = Boot("MenuKeys");
        Open("Controls");
        Open("Down");
        Assert.Contains(" Press a key\n", CTestGame.Screen());
        CTestGame.Press(KeyCode.S);
        Assert.Equal("s", Ini("KeysN1", "Down"));
        Assert.Contains("145 660 s\n", CTestGame.Screen());
        CTestGame.Press(KeyCode.UpArrow);
        CTestGame.Press(KeyCode.S);
        Assert.Equal("Down", CMenuManagerSys.m_pFocusItem.m_gi.m_Name);

        CTestGame.Press(KeyCode.UpArrow);
        CTestGame.Press(KeyCode.Return);
        CTestGame.Press(KeyCode.S);         // a key another entry holds: the two swap
        Assert.Equal("s", Ini("KeysN1", "Up"));
        Assert.Equal("UpArrow", Ini("KeysN1", "Down"));
        Open("JoyAction");
        Assert.Contains("440 660 Press a button\n", CTestGame.Screen());
        CTestGame.Press(KeyCode.Joystick1Button2);
        Assert.Equal("Button 3", Ini("JoyN1", "MenuAction"));
        Open("Back");
        Assert.Matches(@"\nUp\s*=\s*s\r?\n", File.ReadAllText(Path.Combine(Dir, "MyGame.ini")));
    }

    [Fact]
    public void MenuSubmenuAndBack()
    {
        Boot("MenuNavigation", "Menu/Pre.menu", "def X 0\n#if 0\nadd X 100\n#elif 1\nadd X 20\n#endif\n"      // not in MenuList: read below
            + "#if 1\nadd X 1\n#elif 1\nadd X 10\n#else\nadd X 1000\n#endif\n#ifnot 1\nadd X 2000\n#elifnot 1\nadd X 3000\n#else\nadd X 300\n#endif\nitem R\n{\npos X 0 Left\n}\n"
            + "item T\n{\ntext MenuYes\nonrenderif /Intern/EditResult 1\n{\nlog \"r\"\n}\nonactionif /Intern/EditResult 1\n{\nlog \"a\"\n}\n}\n");
        Open("Controls");
        Assert.Same(CMenuManagerSys.GetMenu("Controls"), CMenuManagerSys.m_pTopMenu);
        CTestGame.Focus("JoyAction");     // an item of the submenu ControlsJoy, reached from Controls
        Assert.Same(CMenuManagerSys.GetMenu("ControlsJoy"), CMenuManagerSys.m_pFocusItem.m_Owner);
        CTestGame.Press(KeyCode.Escape);
        Assert.Same(CMenuManagerSys.GetMenu("Main"), CMenuManagerSys.m_pTopMenu);
        Assert.Null(CMenuManagerSys.m_pTopMenu.m_Next);

        var Menu = new CMenu();     // a menu file's preprocessor: one branch of an #if / #elif / #else is read
        Menu.Init("Pre.menu");
        Assert.Equal(321f, Menu.GetItem("R").m_gi.m_Pos.x);
        Assert.Equal(0, (int)(Menu.GetItem("T").m_Flag & CMenuItem.EFlag.es_Unselectable));     // an OnActionIf after an OnRenderIf is no OnRender
    }

    [Fact]
    public void QuitEndsTheGame()
    {
        Boot("MenuQuit");
        CTestGame.Focus("Quit");
        CTestGame.Press(KeyCode.Return);
        Assert.True(PlayerLoop.QuitRequested);
    }

    [Fact]
    public void CrashInAnActionIsCountedAndTheMenusGoOn()
    {
        Boot("MenuCrash");
        CMenuManagerSys.GetMenu("Main").GetItem("Settings", false, false).m_pAction[0].Action = CMenuItem.EAction.e_Crash;
        CTestGame.Press(KeyCode.Return);
        Assert.Equal("1", Ini("Intern", "LoopGuiProcess"));
        Assert.Equal(CLoop.EReport.e_Crash, CLoop.m_NeedToSendReport);
        Assert.Contains(" Settings\n", CTestGame.Screen());
        Assert.DoesNotContain(" The game crashed", CTestGame.Screen());    // not while the report waits
    }
}
