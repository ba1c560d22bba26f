using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

public class SteamTests
{
    // A start with KeyStore.txt naming the Steam store (CSteamEarlyInit turns Steam on); the stats
    // have come through the callbacks by then.
    static string Start(params (string Name, string Text)[] Files)
    {
        // The KeyStore lines are the player, the store host and an empty line.
        var User = LicenceTests.Start(Files.Append(("KeyStore.txt", "Player\r\nstore.steampowered.com\r\n\r\n")).ToArray());
        Assert.True(CGameSys.m_Steam && SteamManager.Initialized);
        return User;
    }

    static bool Achieved(string Name)
    {
        bool Achieved;
        // The returned flag is ignored, so a name with no entry reads as not achieved.
        SteamUserStats.GetAchievement(Name, out Achieved);
        return Achieved;
    }

    [Fact]
    public void AStatRaisedIsStoredAtQuitAndReadBackAtTheNextStart()
    {
        Start();
        CAchievements.IncreaseStat(EAchievementStat.e_NbAce, 4, false);
        CAchievements.IncreaseStat(EAchievementStat.e_NbAce, 6, false);
        // 90 frames give the run-time and play-time stats a nonzero value to store.
        CTestGame.Frames(90);           // play time
        LicenceTests.Restart(() => CGameSys.m_StatsVersion = 2);    // quits (the stats are stored), then a new version starts
        // The two raises of 4 and 6 add up to 10.
        Assert.Equal(10, CAchievements.GetStatInt(EAchievementStat.e_NbAce));
        Assert.True(CAchievements.GetStatInt(EAchievementStat.e_LastRunTime) > 0);
        Assert.True(CAchievements.GetStatInt(EAchievementStat.e_PlayTimeWin) > 0);
        Assert.Equal(2, CAchievements.GetStatInt(EAchievementStat.e_StatsVersion));
        // Turning Steam on does not lift the trial.
        Assert.True(CGameSys.m_Trial);
    }

    [Fact]
    public void AnAchievementIsSetWhenItsStatReachesIt()
    {
        Start(("Steam/Schema.ini", "[NbAce_10]\nname=Ten aces\nstat=NbAce\nunlock=10\n[NbAce_100]\nstat=NbAce\nunlock=100\n"));
        CAchievements.IncreaseStat(EAchievementStat.e_NbAce, 9);
        Assert.False(Achieved("NbAce_10"));
        // One more brings the stat to 10, the first unlock, but not to 100.
        CAchievements.IncreaseStat(EAchievementStat.e_NbAce);
        Assert.True(Achieved("NbAce_10"));
        Assert.False(Achieved("NbAce_100"));
        Assert.True(CGameSys.m_Trial);
    }

    [Fact]
    public void AWorkshopFolderIsMountedAsAModAndAnAddonIsNot()
    {
        // Only 1001 has a Desc.ini. It is mounted as a mod and its Data is read. 1002 is an addon,
        // and its Data/Voice.txt stays unreadable.
        Start(("Workshop/1001/Desc.ini", "[Desc]\nName=Courts\n"), ("Workshop/1001/Item.ini", "Title=Courts\nType=Court\n"),
            ("Workshop/1001/Data/Court.txt", "from the mod"),
            ("Workshop/1002/Item.ini", "Title=Voices\nType=Voice\n"), ("Workshop/1002/Data/Voice.txt", "from the addon"));
        Assert.Equal("from the mod", CTooFile.ReadAllFile("Data/Court.txt"));
        Assert.Null(CTooFile.ReadAllFile("Data/Voice.txt"));
        Assert.Equal(CWorkshopItem.EBaseType.e_Mod, CSteam.FindItem("1001").m_BaseType);
        Assert.Equal(CWorkshopItem.EBaseType.e_Addon, CSteam.FindItem("1002").m_BaseType);
        Assert.Equal("Courts", CSteam.FindItem("1001").m_Name);       // from the details query
        Assert.Equal("Voices", CSteam.GetWorkshopItem("Voice").Single().m_Name);
        Assert.True(CGameSys.m_Trial);
    }

    [Fact]
    public void TheOverlayPausesTheGameAndResumesWhatItPaused()
    {
        Start();
        SteamAPI.PostCallback(new GameOverlayActivated_t { m_bActive = 1 });
        PlayerLoop.RunFrame();
        Assert.True(CGameSys.m_Pause);
        Assert.Equal(0f, Time.timeScale);
        SteamAPI.PostCallback(new GameOverlayActivated_t { m_bActive = 0 });
        PlayerLoop.RunFrame();
        Assert.False(CGameSys.m_Pause);
        Assert.Equal(1f, Time.timeScale);

        // Both callbacks come before one frame. The pause the player made must survive the overlay
        // closing.
        CGameSys.m_pCurrent.SetPause(true);     // paused by the player: the overlay leaves it paused
        SteamAPI.PostCallback(new GameOverlayActivated_t { m_bActive = 1 });
        SteamAPI.PostCallback(new GameOverlayActivated_t { m_bActive = 0 });
        PlayerLoop.RunFrame();
        Assert.True(CGameSys.m_Pause);
        Assert.True(CGameSys.m_Trial);
    }
}
