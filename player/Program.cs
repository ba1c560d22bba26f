// The start: does the Unity player's part for the boot scene, then runs frames and the commands of standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] Args)
    {
        for (var I = 0; I + 1 < Args.Length; ++I)
        {
            if (Args[I] == "--user")
            {
                Application.persistentDataPath = Path.GetFullPath(Args[I + 1]);
            }
        }
        BuildBootScene();

        var Commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string Line; (Line = Console.ReadLine()) != null;)
            {
                Commands.Add(Line);
            }
            Commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        var Clock = Stopwatch.StartNew();
        var NextFrame = 0.0;
        var Frames = 0;     // frames the last command takes (a key: 1, wait N: N)
        while (!PlayerLoop.QuitRequested)
        {
            while (Frames == 0 && !PlayerLoop.QuitRequested && Commands.TryTake(out var Line))
            {
                Frames = Apply(Line.Trim());
            }
            if (Frames == 0 && Commands.IsCompleted)
            {
                Application.Quit();
            }
            if (PlayerLoop.QuitRequested)
            {
                break;
            }
            PlayerLoop.RunFrame();
            if (m_ClickNextFrame)
            {
                m_ClickNextFrame = false;
                Input.SetMouse(Input.mousePosition.x, Input.mousePosition.y, true);
            }
            if (PlayerLoop.FrameCount == 1)
            {
                PlayerLoop.SetFocus(true);  // the player's window has the focus once started
            }
            Frames = Math.Max(0, Frames - 1);

            NextFrame += 1000.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            var Ahead = NextFrame - Clock.Elapsed.TotalMilliseconds;
            if (Ahead > 0)
            {
                Thread.Sleep((int) Ahead);
            }
            else if (Ahead < -250)
            {
                NextFrame = Clock.Elapsed.TotalMilliseconds;   // too late: don't catch up
            }
        }
        PlayerLoop.Quit();
        return 0;
    }

    static int m_SoundsShown;

    static bool m_ClickNextFrame;

    // Applies one command; returns the number of frames it takes.
    static int Apply(string Line)
    {
        var Words = Line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (Words.Length == 0)
        {
            return 0;
        }
        switch (Words[0])
        {
            case "quit":
                Application.Quit();
                return 0;
            case "screen":
                foreach (var Text in GUI.DrawnTexts.OrderBy(T => T.Rect.y).ThenBy(T => T.Rect.x))
                {
                    Console.WriteLine("{0} {1} {2}", Math.Round(Text.Rect.y), Math.Round(Text.Rect.x), Text.Text.Replace('\n', ' '));
                }
                Console.Out.Flush();
                return 0;
            case "images":
                foreach (var Image in GUI.DrawnImages)
                {
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}x{3} {4} {5:0.###} {6:0.###} {7:0.###} {8:0.###}", Math.Round(Image.Rect.y), Math.Round(Image.Rect.x),
                        Math.Round(Image.Rect.width), Math.Round(Image.Rect.height), Image.Texture, Image.Color.r, Image.Color.g, Image.Color.b, Image.Color.a));
                }
                Console.Out.Flush();
                return 0;
            case "focus":
                if (Words.Length == 2 && (Words[1] == "on" || Words[1] == "off"))
                {
                    PlayerLoop.SetFocus(Words[1] == "on");
                    Console.WriteLine("time {0} scale {1}", Time.time.ToString("0.##", CultureInfo.InvariantCulture), Time.timeScale.ToString(CultureInfo.InvariantCulture));
                    return 1;
                }
                break;
            case "sounds":
                // What the audio stand-in played since the last `sounds`, then the sources playing now: source clip volume.
                foreach (var Played in AudioSource.Played.Skip(m_SoundsShown))
                {
                    Console.WriteLine("played {0} {1} {2}", Played.Source.name, Played.Clip.name, Played.Volume);
                }
                m_SoundsShown = AudioSource.Played.Count;
                foreach (var Source in AudioSource.Played.Select(P => P.Source).Distinct().Where(S => S && S.isPlaying))
                {
                    Console.WriteLine("playing {0} {1} {2}", Source.name, Source.clip.name, Source.volume);
                }
                Console.Out.Flush();
                return 0;
            case "wait":
                if (Words.Length == 2 && int.TryParse(Words[1], out var N) && N >= 0)
                {
                    return N;
                }
                break;
            case "text":
                Input.SetInputString(Line.Length > 5 ? Line.Substring(5) : string.Empty);
                return 1;
            case "mouse":
                // X Y as `screen` prints them: pixels from the top left; Unity's mouse y is from the bottom.
                if (Words.Length >= 3 && float.TryParse(Words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var X)
                    && float.TryParse(Words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var Y))
                {
                    // The pointer moves in one frame and clicks in the next, as a hand would.
                    Input.SetMouse(X, Screen.height - Y, false);
                    m_ClickNextFrame = Words.Length > 3 && Words[3] == "click";
                    return m_ClickNextFrame ? 2 : 1;
                }
                break;
            default:
                if (Words.Length == 1 && char.IsLetter(Line[0]) && Enum.TryParse(Line, true, out KeyCode Key))
                {
                    Input.PressKey(Key);
                    return 1;
                }
                break;
        }
        Console.Error.WriteLine("Unknown command: " + Line);
        return 0;
    }

    // The boot scene's objects, with the fields the scene sets before Awake.
    public static void BuildBootScene()
    {
        var Background = new GameObject("Background3D");
        var Quad = new Mesh { name = "Quad" };     // Unity's built-in quad (CMenu's 3D background tests the name)
        Quad.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
        Quad.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        Quad.SetTriangles(new[] { 0, 3, 1, 3, 0, 2 }, 0, true);
        Background.AddComponent<MeshFilter>().mesh = Quad;
        Background.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "Background" } };    // art: a blank placeholder

        var CameraBackground = new GameObject("CameraBackground").AddComponent<Camera>();
        CameraBackground.gameObject.AddComponent<CUnityEventRedirect>();
        var CameraMenu3D = new GameObject("CameraMenu3D").AddComponent<Camera>();
        var MenuLight = new GameObject("MenuLight").AddComponent<Light>();

        // The skin's own styles (Label, Button, Toggle … are the skin's built-in ones); fonts are art: blank placeholders.
        var Skin = new GUISkin();
        Skin.customStyles = new[] { "NormalFont", "BigFont", "SmallFont", "HugeChars", "DialogBg", "TooltipBg" }
            .Select(Name => new GUIStyle { name = Name, font = Resources.Load<Font>("Fonts/" + Name) }).ToArray();

        var GameSys = new GameObject("GameSys");
        GameSys.SetActive(false);       // Awake runs on activation, once the fields are set
        GameSys.AddComponent<CSteamEarlyInit>().m_SteamAppIdNum = CGameSys.m_SteamAppIdNum;
        var Game = GameSys.AddComponent<CGameSys>();
        Game.m_Background3D = new[] { Background };
        Game.m_CameraBackground = CameraBackground;
        Game.m_CameraMenu3D = CameraMenu3D;
        Game.m_MenuLight = MenuLight;
        Game.m_MyGuiSkin = Skin;
        var Gui = GameSys.AddComponent<CGui>();
        Gui.m_MyGuiSkin = Skin;
        Gui.m_Camera = CameraBackground;
        GameSys.SetActive(true);
    }
}
