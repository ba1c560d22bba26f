using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
    static string UserDir(string Name)
    {
        return Path.Combine(Path.GetTempPath(), "GameSysTests", Name);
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
}
