using System.IO;
using System.Linq;
using UnityEngine;

// Boots the game's boot scene through the player loop, as the player does (player/Program.cs).
public static class CTestGame
{
    // A fresh game in UserDir (made empty), run until the main menu is drawn.
    public static void Boot(string UserDir)
    {
        PlayerLoop.Reset();
        if (Directory.Exists(UserDir))
        {
            Directory.Delete(UserDir, true);
        }
        Application.persistentDataPath = UserDir;
        Program.BuildBootScene();
        PlayerLoop.RunFrame();
        PlayerLoop.SetFocus(true);
        Frames(4);
    }

    public static void Frames(int N)
    {
        for (var I = 0; I < N; ++I)
        {
            PlayerLoop.RunFrame();
        }
    }

    // The texts drawn in the last frame, one a line, top to bottom, as the player's `screen` prints them.
    public static string Screen()
    {
        return string.Join("\n", GUI.DrawnTexts.OrderBy(T => T.Rect.y).ThenBy(T => T.Rect.x)
            .Select(T => Mathf.Round(T.Rect.y) + " " + Mathf.Round(T.Rect.x) + " " + T.Text.Replace('\n', ' ')));
    }
}
