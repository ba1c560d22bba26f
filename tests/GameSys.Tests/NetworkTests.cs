using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// Two players meet on this machine. CNetworkSys is all statics (one NetManager a process), so the other
// player is a player process (player/, as a user starts it), driven by its commands and `screen`.
public class NetworkTests
{
    const int es_HostPort = 47123, es_ServerPort = 47380;

    static string UserDir(string Name)
    {
        return Path.Combine(Path.GetTempPath(), "GameSysTests", Name);
    }

    // The player program in its own process, with a user folder holding MyGame.ini.
    sealed class COtherPlayer : IDisposable
    {
        readonly Process m_Process;
        readonly BlockingCollection<string> m_Lines = new BlockingCollection<string>();

        public COtherPlayer(string Name, string Ini)
        {
            string User = UserDir(Name);
            if (Directory.Exists(User))
            {
                Directory.Delete(User, true);
            }
            Directory.CreateDirectory(User);
            File.WriteAllText(Path.Combine(User, "MyGame.ini"), Ini);
            var Start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            Start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            Start.ArgumentList.Add("--user");
            Start.ArgumentList.Add(User);
            m_Process = Process.Start(Start);
            m_Process.OutputDataReceived += (_, Line) => { if (Line.Data != null) m_Lines.Add(Line.Data); };
            m_Process.ErrorDataReceived += (_, Line) => { };
            m_Process.BeginOutputReadLine();
            m_Process.BeginErrorReadLine();
            Send("wait 20", "Return", "wait 20");      // the trial notice
        }

        public void Send(params string[] Commands)
        {
            foreach (string Command in Commands)
            {
                m_Process.StandardInput.WriteLine(Command);
            }
            m_Process.StandardInput.Flush();
        }

        // The texts of its last frame (`screen`), while this process keeps its own game running.
        public string[] Screen()
        {
            while (m_Lines.TryTake(out _))
            {
            }
            Send("screen");
            string First = null;
            for (int i = 0; i < 200 && !m_Lines.TryTake(out First); ++i)
            {
                Run(1);
            }
            Run(6);
            return new[] { First }.Concat(m_Lines.ToArray()).Where(L => L != null).ToArray();
        }

        public bool Shows(string Text, int Tries = 20)
        {
            for (int i = 0; i < Tries; ++i)
            {
                if (Screen().Any(L => L.Contains(" " + Text)))
                {
                    return true;
                }
            }
            return false;
        }

        // A click on the drawn text (as a user points at it), once it is drawn.
        public void Click(string Text)
        {
            Assert.True(Shows(Text), "not drawn: " + Text);
            string[] Line = Screen().First(L => L.EndsWith(" " + Text)).Split(' ');
            string At = (int.Parse(Line[1]) + Text.Length * 4) + " " + (int.Parse(Line[0]) + 8);
            Send("mouse " + At, "wait 5", "mouse " + At + " click", "wait 20");
            Screen();                                       // once the click is done
        }

        public void Dispose()
        {
            Send("quit");
            if (!m_Process.WaitForExit(10000))
            {
                m_Process.Kill();
            }
        }
    }

    // Frames of the game in this process, in real time (the other player runs in real time).
    static void Run(int Frames)
    {
        for (int i = 0; i < Frames; ++i)
        {
            Thread.Sleep(15);
            PlayerLoop.RunFrame();
        }
    }

    static bool RunUntil(Func<bool> Done, int Frames = 400)
    {
        for (int i = 0; i < Frames && !Done(); ++i)
        {
            Run(1);
        }
        return Done();
    }

    static void Do(string Menu, string Item)
    {
        CMenu pMenu = CMenuManagerSys.GetMenu(Menu);
        if (CMenuManagerSys.m_pTopMenu != pMenu)
        {
            CMenuManagerSys.SetTopMenu(pMenu);
        }
        CMenuManagerSys.DoAction(pMenu.GetItem(Item));
        Run(2);
    }

    static int Status()
    {
        return (int) CNetworkSys.GetSessionStatus();
    }

    // The other player hosts on es_HostPort; this one finds it by address and joins: both see the connection.
    static COtherPlayer HostAndJoin(string Name)
    {
        var Host = new COtherPlayer(Name + "Host", "[Network]\r\nPort = " + es_HostPort + "\r\nPrivateHost = 1\r\nSessionName = Court\r\n");
        CTestGame.Boot(UserDir(Name), "MyGame.ini", "[Network]\r\nFindAddress = 127.0.0.1:" + es_HostPort + "\r\n");
        Host.Click("Network");
        Host.Click("Host a game");
        Host.Click("Host");
        Assert.True(Host.Shows("Waiting for a player"));
        Do("NetFind", "Search");
        Assert.True(RunUntil(() => CToo.m_Ini.GetInt("NW_Intern", "NbHost") == 1));
        Assert.Equal("Court", CToo.m_Ini.GetString("NW_Intern", "Host00"));
        Do("NetFind", "Host0");
        Assert.True(RunUntil(() => Status() == (int) CNetworkSys.EStatus.e_Connected));
        Assert.Equal("Court", CToo.m_Ini.GetString("NetHostInfo", "SessionName"));
        Assert.Equal(412, CToo.m_Ini.GetInt("NetHostInfo", "GameBuild"));
        Assert.True(Host.Shows("Connected"));
        return Host;
    }

    [Fact]
    public void TwoPlayersFindJoinAndChat()
    {
        using (COtherPlayer Host = HostAndJoin("NetChat"))
        {
            Assert.True(RunUntil(() => CToo.m_Ini.GetInt("NW_Intern", "Ping") > 0), "no ping measured");

            Do("NetLobby", "Chat");                         // HudChat on top: its line takes the typed text
            Run(40);                                        // (Return ends a text entry 0.5 s after it starts)
            Input.SetInputString("hello host");
            Run(3);
            Assert.True(Host.Shows(">>hello host"));        // the host sees the line being typed
            Input.PressKey(KeyCode.Return);
            Run(3);
            Assert.True(Host.Shows("> hello host"));            // then the line sent
            Input.PressKey(KeyCode.Escape);
            Run(3);
            Assert.Same(CMenuManagerSys.GetMenu("NetLobby"), CMenuManagerSys.m_pTopMenu);

            Host.Click("Chat");
            Host.Send("text hi from the host", "wait 3", "Return", "wait 10", "Escape", "wait 5");
            Assert.True(RunUntil(() => CToo.m_Ini.GetString("NW_Intern", "Chat01").EndsWith("> hi from the host")));
            Assert.Contains(GUI.DrawnTexts, T => T.Text.EndsWith("> hello host"));     // the earlier line stays, here
            Assert.True(Host.Shows("> hello host"));                                    // and on the host

            Do("NetLobby", "Leave");
            Assert.True(Host.Shows("Waiting for a player"));     // the host saw the player leave
            string Log = File.ReadAllText(Directory.GetFiles(UserDir("NetChat"), "*.txt", SearchOption.AllDirectories).Single(F => F.Contains("ChatLog")));
            Assert.Matches(@"\] >>>> hello host\r\n", Log);
            Assert.Matches(@"\] << hi from the host\r\n", Log);

            Do("NetFind", "Host0");                         // the game's line joins again
            Assert.True(RunUntil(() => Status() == (int) CNetworkSys.EStatus.e_Connected));
            Assert.True(Host.Shows("Connected"));
        }
        PlayerLoop.Quit();
    }

    [Fact]
    public void BanRefusesTheReconnect()
    {
        using (COtherPlayer Host = HostAndJoin("NetBan"))
        {
            Host.Click("Ban");
            Do("NetLobby", "Leave");
            Assert.True(Host.Shows("Waiting for a player"));

            Do("NetFind", "Host0");                         // the host no longer takes this player's connection
            Assert.True(RunUntil(() => Status() != (int) CNetworkSys.EStatus.e_Connecting, 600));
            Assert.Equal(-1, CToo.m_Ini.GetInt("NW_Intern", "JoinResult"));
            Assert.True(Host.Shows("Waiting for a player"));

            Do("NetFind", "Search");                        // nor answers its search
            Run(60);
            Assert.Equal(0, CToo.m_Ini.GetInt("NW_Intern", "NbHost"));

            CToo.m_Ini.SetValue("Network", "FindAddress", "nosuchhost.invalid:" + es_HostPort);
            Do("NetFind", "Search");                        // a host name that doesn't resolve finds nothing
            Assert.Equal(0, CToo.m_Ini.GetInt("NW_Intern", "NbHost"));
        }
        PlayerLoop.Quit();
    }

    [Fact]
    public void MasterServerListsARegisteredHost()
    {
        var Server = new MasterServer(es_ServerPort);
        Server.Start();
        try
        {
            string Url = "127.0.0.1:" + es_ServerPort;
            CTestGame.Boot(UserDir("NetList"), "MyGame.ini", "[Network]\r\nPort = " + es_HostPort + "\r\nSessionName = Center\r\nServerUrl = " + Url
                + "/register\r\nServerListUrl = " + Url + "/list\r\n");
            Do("NetHost", "Start");                         // a public host registers
            Assert.True(RunUntil(() => CNetworkSys.m_PublicId > 0));
            Assert.Equal((int) CNetworkSys.EStatus.e_HostWaiting, Status());

            Do("NetOnline", "Refresh");                     // the list, then a query to each listed host
            Assert.True(RunUntil(() => CNetworkSys.m_NbHostedGame == 1));
            Run(2);
            Assert.Equal(1, CToo.m_Ini.GetInt("NW_Intern", "NbServer"));
            Assert.Equal("Center", CToo.m_Ini.GetString("NetServer0", "SvName"));
            Assert.Equal("127.0.0.1:" + es_HostPort, CNetworkSys.m_ServerList[0].Address);
            Assert.NotEqual(-1, CToo.m_Ini.GetInt("NetServer0", "SvPing"));
        }
        finally
        {
            PlayerLoop.Quit();
            Server.Stop();
        }
    }
}
