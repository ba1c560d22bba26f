using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

// Boots the game's boot scene through the player loop, as the player does (player/Program.cs).
public static class CTestGame
{
    // A fresh game in UserDir (made empty, then Files written in it: name, text, name, text …), run until the main menu is drawn.
    public static void Boot(string UserDir, params string[] Files)
    {
        PlayerLoop.Reset();
        ResetStatics();
        if (Directory.Exists(UserDir))
        {
            Directory.Delete(UserDir, true);
        }
        Application.persistentDataPath = UserDir;
        for (var I = 0; I + 1 < Files.Length; I += 2)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(UserDir, Files[I])));
            File.WriteAllText(Path.Combine(UserDir, Files[I]), Files[I + 1]);
        }
        StartScene(4);
    }

    // The boot scene built and run for NbFrames frames, as the player starts (the focus once started).
    internal static void StartScene(int NbFrames)
    {
        Program.BuildBootScene();
        PlayerLoop.RunFrame();
        PlayerLoop.SetFocus(true);
        Frames(NbFrames);
    }

    // A fresh, empty user folder for a test that runs without the boot scene.
    public static string NewUserFolder()
    {
        PlayerLoop.Reset();
        string Dir = Path.Combine(Path.GetTempPath(), "GameSysTests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Dir);
        Application.persistentDataPath = Dir;
        return Dir;
    }

    public static void Frames(int N)
    {
        for (var I = 0; I < N; ++I)
        {
            PlayerLoop.RunFrame();
        }
    }

    // A key down for one frame, then the frames the menus take to act on it.
    public static void Press(KeyCode Key, int Times = 1)
    {
        for (var I = 0; I < Times; ++I)
        {
            Input.PressKey(Key);
            Frames(5);
        }
    }

    // Moves the focus down (round the menu) to the item Name.
    public static void Focus(string Name)
    {
        for (var I = 0; I < 30 && CMenuManagerSys.m_pFocusItem.m_gi.m_Name != Name; ++I)
        {
            Press(KeyCode.DownArrow);
        }
        Xunit.Assert.Equal(Name, CMenuManagerSys.m_pFocusItem.m_gi.m_Name);
    }

    // The texts drawn in the last frame, one a line, top to bottom, as the player's `screen` prints them.
    public static string Screen()
    {
        return string.Join("\n", GUI.DrawnTexts.OrderBy(T => T.Rect.y).ThenBy(T => T.Rect.x)
            .Select(T => Mathf.Round(T.Rect.y) + " " + Mathf.Round(T.Rect.x) + " " + T.Text.Replace('\n', ' ')));
    }

    // A player process starts with the statics of the game and the stand-ins as their initializers
    // set them (Unity reloads them on each start): taken once when the tests load, put back on each Boot.
    static readonly Dictionary<FieldInfo, object> m_Initial = new Dictionary<FieldInfo, object>();
    static readonly Assembly[] m_Assemblies = { typeof(CGameSys).Assembly, typeof(PlayerLoop).Assembly };

    [ModuleInitializer]
    internal static void TakeStatics()
    {
        foreach (var Type in m_Assemblies.SelectMany(A => A.GetTypes()).Where(T => !T.ContainsGenericParameters))
        {
            RuntimeHelpers.RunClassConstructor(Type.TypeHandle);
            foreach (var Field in Type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!Field.IsLiteral)
                {
                    m_Initial[Field] = Copy(Field.GetValue(null), new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                }
            }
        }
    }

    internal static void ResetStatics()
    {
        foreach (var Pair in m_Initial)
        {
            var Value = Copy(Pair.Value, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            var Current = Pair.Key.GetValue(null);
            if (!Pair.Key.IsInitOnly)
            {
                Pair.Key.SetValue(null, Value);
            }
            else if (Current is Array Items)
            {
                Array.Copy((Array) Value, Items, Items.Length);
            }
            else if (Current != null && !Current.GetType().IsValueType)
            {
                CopyFields(Value, Current, null);
            }
        }
    }

    // A deep copy of the game's own objects, arrays and collections; other objects are shared.
    static object Copy(object Value, Dictionary<object, object> Done)
    {
        if (Value == null || Value is string || Value is Delegate || Value.GetType().IsPrimitive || Value.GetType().IsEnum)
        {
            return Value;
        }
        var Type = Value.GetType();
        if (Done.TryGetValue(Value, out var Made))
        {
            return Made;
        }
        if (Value is Array Items)
        {
            var Clone = (Array) Items.Clone();
            Done[Value] = Clone;
            if (Items.Rank == 1 && !Type.GetElementType().IsPrimitive)
            {
                for (var I = 0; I < Items.Length; ++I)
                {
                    Clone.SetValue(Copy(Items.GetValue(I), Done), I);
                }
            }
            return Clone;
        }
        if (!m_Assemblies.Contains(Type.Assembly) && !(Type.Namespace ?? "").StartsWith("System.Collections") && !Type.IsValueType)
        {
            return Value;
        }
        var Copied = RuntimeHelpers.GetUninitializedObject(Type);
        Done[Value] = Copied;
        CopyFields(Value, Copied, Done);
        return Copied;
    }

    static void CopyFields(object From, object To, Dictionary<object, object> Done)
    {
        for (var Type = From.GetType(); Type != null; Type = Type.BaseType)
        {
            foreach (var Field in Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var Value = Field.GetValue(From);
                Field.SetValue(To, Done == null ? Value : Copy(Value, Done));
            }
        }
    }
}
