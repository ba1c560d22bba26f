using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SoundTests
{
    // The sound engine started on a fresh user folder with its own Sound.ini (null: the shipped one),
    // a 1 s Ogg file in Sounds/ for each sound and a 60 s one in Music/ for each track.
    static string NewUser(string SoundIni, string[] Sounds, string[] Music = null)
    {
        PlayerLoop.Reset();
        AudioSource.Played.Clear();
        AudioSettings.Reset(new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo });
        var Dir = Path.Combine(Path.GetTempPath(), "SoundTests", Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = Dir;
        Directory.CreateDirectory(Path.Combine(Dir, "Specifics/Ini"));
        if (SoundIni != null)
        {
            File.WriteAllText(Path.Combine(Dir, "Specifics/Ini/Sound.ini"), SoundIni);
        }
        foreach (var Name in Sounds)
        {
            WriteOgg(Path.Combine(Dir, "Sounds", Name + ".ogg"), 1);
        }
        foreach (var Name in Music ?? new string[0])
        {
            WriteOgg(Path.Combine(Dir, "Music", Name + ".ogg"), 60);
        }
        CTooFile.m_ModPath = null;
        CToo.m_Ini = new CTooIni();
        CToo.m_RootMonoBehaviour = new GameObject("Root").AddComponent<CDspStereoUpmix>();
        CSoundEngine.m_Ini = null;
        CGameSys.m_SoundFx = true;
        CSoundEngine.Init(4);
        return Dir;
    }

    // One Ogg page: the Vorbis identification header (44100 Hz) and, as granule position, the length in samples.
    public static void WriteOgg(string FileName, int Seconds)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FileName));
        var Data = new byte[27 + 1 + 30];
        System.Text.Encoding.ASCII.GetBytes("OggS").CopyTo(Data, 0);
        BitConverter.GetBytes((long) Seconds * 44100).CopyTo(Data, 6);
        Data[26] = 1;
        Data[27] = 30;
        Data[28] = 1;
        System.Text.Encoding.ASCII.GetBytes("vorbis").CopyTo(Data, 29);
        Data[39] = 2;
        BitConverter.GetBytes(44100).CopyTo(Data, 40);
        File.WriteAllBytes(FileName, Data);
    }

    static string Name(AudioClip Clip)
    {
        return Clip != null ? Path.GetFileNameWithoutExtension(Clip.name) : null;
    }

    static void RunFrames(int Count)
    {
        for (var I = 0; I < Count; ++I)
        {
            PlayerLoop.RunFrame();
        }
    }

    // The game booted in a fresh user folder, then sound files put in it: the music is tried again
    // each frame until it plays, an effect on its first play.
    static void Boot(string Name)
    {
        var Dir = Path.Combine(Path.GetTempPath(), "SoundTests", Name);
        CTestGame.Boot(Dir);
        AudioSource.Played.Clear();
        foreach (var Sound in new[] { "MenuMove", "MenuOut" })
        {
            WriteOgg(Path.Combine(Dir, "Sounds", Sound + ".ogg"), 1);
        }
        foreach (var Music in new[] { "Menu/Theme", "Game/Match", "Menu_Ingame/Pause" })
        {
            WriteOgg(Path.Combine(Dir, "Music", Music + ".ogg"), 60);
        }
        RunFrames(1);
    }

    [Fact]
    public void MenuPlaysItsMusicAndSoundsAndTheSoundMenuSetsTheMusicVolume()
    {
        Boot("Menu");
        var Track = CSoundEngine.GetTrack().m_AudioSource;
        Assert.Equal("Theme", Name(Track.clip));
        Assert.True(Track.isPlaying);
        Assert.Equal(0.8f, Track.volume);               // [Sound] MusicVolume
        CTestGame.Press(KeyCode.Return);                          // closes the trial notice
        CTestGame.Press(KeyCode.DownArrow);
        var Move = AudioSource.Played.Last();
        Assert.Equal("MenuMove", Name(Move.Clip));
        Assert.Equal(1f, Move.Volume);
        Assert.True(Move.Source.isPlaying);
        CGameSys.m_pCurrent.SetPause(true);             // the game pauses, so do its sounds
        Assert.False(Move.Source.isPlaying);
        CGameSys.m_pCurrent.SetPause(false);
        Assert.True(Move.Source.isPlaying);

        for (var I = 0; I < 3; ++I)
        {
            CTestGame.Press(KeyCode.DownArrow);
        }
        CTestGame.Press(KeyCode.Return);                          // Sound
        Assert.Contains(" Music volume", CTestGame.Screen());
        Assert.Contains(" 80%", CTestGame.Screen());
        CTestGame.Press(KeyCode.X);                               // MenuLower
        Assert.Equal(0.7f, Track.volume, 4);
        Assert.True(Track.isPlaying);
        Assert.Contains(" 70%", CTestGame.Screen());
    }

    [Fact]
    public void LeavingTheInGameMenuCrossFadesToTheGameMusic()
    {
        Boot("InGame");
        CTestGame.Press(KeyCode.Return);                          // closes the trial notice
        CMenuManagerSys.ExitMenu();                     // a game starts (the startgame action)
        CGameSys.OpenInGameMenu();                      // and opens its menu
        RunFrames(200);
        var Menu = CSoundEngine.GetTrack().m_AudioSource;
        Assert.Equal("Pause", Name(Menu.clip));
        CTestGame.Press(KeyCode.Return);                          // Resume
        var Game = CSoundEngine.GetTrack().m_AudioSource;
        Assert.Equal("Match", Name(Game.clip));
        Assert.Same(Menu, CSoundEngine.GetFadingOut().m_AudioSource);
        RunFrames(85);                                  // 1.5 s: halfway
        Assert.True(Menu.isPlaying && Game.isPlaying);
        Assert.InRange(Game.volume, 0.35f, 0.45f);
        Assert.InRange(Menu.volume, 0.35f, 0.45f);
        RunFrames(100);
        Assert.False(Menu.isPlaying);
        Assert.Equal(0.8f, Game.volume);
    }

    [Fact]
    public void SoundIniResolvesRedirFamiliesWeightsAndNone()
    {
        NewUser("[Menu]\nSound01 = Click1 0.5,Click2 . 3\nRedir = Base\n[Base]\nSound03 = BaseOut\n"
            + "[Ogre]\nRedir = Monster\nStep = <None>\n[Monster]\nRoar = MonsterRoar\nStep = MonsterStep\n",
            new[] { "Click1", "Click2", "BaseOut", "MonsterRoar", "MonsterStep", "GoblinHit" });
        Assert.Equal("BaseOut", Name(CSoundEngine.GetClip("Menu", "Sound03", null)));          // Redir
        Assert.Null(CSoundEngine.GetClip("Menu", "Sound09", null));                             // nowhere
        Assert.Equal("MonsterRoar", Name(CSoundEngine.GetClip("Ogre", "Roar", null)));          // Redir
        Assert.Equal("MonsterRoar", Name(CSoundEngine.GetClip("Ogre^8C00", "Roar", null)));     // a variation of Ogre
        Assert.Equal("MonsterRoar", Name(CSoundEngine.GetClip("Goblin", "Roar", "Monster")));   // family
        Assert.Equal("GoblinHit", Name(CSoundEngine.GetClip("Goblin", "Hit", "Monster")));      // <Obj><Clip> file
        Assert.Null(CSoundEngine.GetClip("Ogre", "Step", "Monster"));                           // <None> wins

        // Click2 weighs 3, Click1 1 (at half volume)
        var Counts = new int[2];
        for (var I = 0; I < 1000; ++I)
        {
            AudioSource.Played.Clear();
            var Index = CSoundEngine.Play2D("Menu", "Sound01", null, 0.8f);
            RunFrames(1);       // a clip loaded from a file plays once loaded
            Counts[Index]++;
            Assert.Equal(Index == 0 ? "Click1" : "Click2", Name(AudioSource.Played[0].Clip));
            Assert.Equal(Index == 0 ? 0.4f : 0.8f, AudioSource.Played[0].Volume);
            CSoundEngine.m_Channel[0].Stop();
        }
        Assert.InRange(Counts[1] / 1000.0, 0.7, 0.8);
    }

    [Fact]
    public void SpeakerModePutsTheUpmixOnTheTrackAndTakesItOff()
    {
        NewUser(null, new string[0], new[] { "Menu/Theme" });
        CSoundEngine.PlayTrack("Menu/Theme");
        CSoundEngine.SetSpeakerMode(1);     // 5.1
        Assert.Equal(AudioSpeakerMode.Mode5point1, AudioSettings.GetConfiguration().speakerMode);
        Assert.Equal(1, CToo.m_Ini.GetInt("Audio", "SpeakerMode", 0));
        var Track = CSoundEngine.GetTrack().m_AudioSource;
        Assert.True(Track.isPlaying);
        Assert.NotNull(CSoundEngine.GetFadingOut().m_AudioSource.GetComponent<CDspStereoUpmix>());
        Assert.NotNull(Track.GetComponent<CDspStereoUpmix>());

        CSoundEngine.SetSpeakerMode(0);
        RunFrames(1);
        Assert.Null(Track.GetComponent<CDspStereoUpmix>());
        Assert.Equal(AudioSpeakerMode.Stereo, AudioSettings.GetConfiguration().speakerMode);
    }

    // A saved music track comes back as music, at the music volume.
    [Fact]
    public void SavedMusicTrackIsLoadedAsMusic()
    {
        var Dir = NewUser(null, new string[0], new[] { "Menu/Theme" });
        CSoundEngine.PlayTrack("Menu/Theme");
        var Fp = CTooFile.Create(Path.Combine(Dir, "Sound.sav"));
        CSoundEngine.Save(Fp);
        Fp.Close();
        CSoundEngine.Init(4);       // a new session
        Fp = CTooFile.Open(Path.Combine(Dir, "Sound.sav"));
        CSoundEngine.Load(Fp);
        Fp.Close();
        var Track = CSoundEngine.GetTrack().m_AudioSource;
        Assert.Equal("Theme", Name(Track.clip));
        Assert.Equal(0.8f, Track.volume);
        Assert.True(Track.isPlaying);
    }
}
