using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class CoreTests
{
    class CItem : CChainElement
    {
        public int m_Value;
        public CItem(int Value) { m_Value = Value; }
    }

    static List<int> Values(CChainList List)
    {
        var Result = new List<int>();
        foreach (CItem Item in List)
        {
            Result.Add(Item.m_Value);
        }
        return Result;
    }

    [Fact]
    public void ChainListKeepsOrderThroughAddsAndRemoves()
    {
        var List = new CChainList();
        var Two = new CItem(2);
        List.AddEnd(Two);
        List.Add(new CItem(1));                 // at the head
        List.AddEnd(new CItem(4));
        List.AddAfter(new CItem(3), Two);
        Assert.Equal(new[] { 1, 2, 3, 4 }, Values(List));
        List.Remove(0);                         // the head moves on
        List.Remove(Two);
        Assert.Equal(new[] { 3, 4 }, Values(List));
        Assert.Equal(2, List.Count);
        Assert.Equal(1, List.GetIndex(List.GetLast()));
    }

    [Fact]
    public void RandomRepeatsItsSequenceAfterSetSeed()
    {
        var a = new CRandom();
        var b = new CRandom();
        a.SetSeed(1, 2, 3);
        b.SetSeed(1, 2, 3);
        double Sum = 0;
        for (int i = 0; i < 2000; i++)
        {
            float f = a.Get();
            Assert.Equal(f, b.Get());
            Assert.InRange(f, 0f, 0.9999999f);
            Sum += f;
        }
        Assert.InRange(Sum / 2000, 0.47, 0.53);
        a.SaveSeed();
        uint First = a.GetInt32();
        a.GetInt32();
        a.RestoreSeed();
        Assert.Equal(First, a.GetInt32());
        b.SetSeed(1, 2, 4);
        Assert.NotEqual(a.GetInt32(), b.GetInt32());
    }

    [Fact]
    public void RectangleAndOrIn()
    {
        var r = new CRectangle(0, 0, 10, 10);
        var s = new CRectangle(5, 2, 20, 8);
        Assert.True((r & s) == new CRectangle(5, 2, 10, 8));
        Assert.True((r | s) == new CRectangle(0, 0, 20, 10));
        Assert.True(r == new CRectangle(0, 0, 10, 10));         // & and | leave their operands
        Assert.Same(r, r.And(s));
        Assert.True(r == new CRectangle(5, 2, 10, 8));
        Assert.True(r.In(5, 2) && !r.In(10, 5) && !r.In(6, 8));  // left and top inside, right and bottom outside
        Assert.True(r.Or(new CRectangle(-1, 0, 0, 1)) == new CRectangle(-1, 0, 10, 8));
        Assert.False(new CRectangle(0, 0, 1, 1).And(new CRectangle(2, 2, 3, 3)));
    }

    [Fact]
    public void InputKeyNamesCombinationsAndAxes()
    {
        string Dir = CTestGame.NewUserFolder();
        File.WriteAllText(Path.Combine(Dir, "Keys.ini"), "[Keys0]\r\nModifier1 = LeftControl\r\nHideGui = x 1\r\n");
        var Ini = new CTooIni("Keys.ini");
        CInput.Init(Ini);
        Assert.Equal(KeyCode.A, CInput.m_KeyNameToCode["A"]);
        Assert.Equal("a", CInput.m_KeyCodeToName[KeyCode.A]);
        Assert.Equal(KeyCode.LeftControl, CInput.m_KeyNameToCode["leftcontrol"]);
        Assert.Equal("Alpha1", CInput.m_KeyCodeToName[KeyCode.Alpha1]);
        Assert.Equal("x 1", Ini.GetString("Keys0", "HideGui"));     // kept, the defaults added
        Assert.Equal("Escape", Ini.GetString("Keys0", "Escape"));
        Assert.True(CInput.IsModifier(KeyCode.LeftControl));

        Input.EndFrame();
        Input.SetKey(KeyCode.LeftControl, true);
        Input.PressKey(KeyCode.X);
        CInput.Process();
        Assert.True(CInput.GetKeyDown(EKey.e_HideGui));
        Assert.Equal("LeftControl+x", CInput.AddModifierDesc("x", CInput.m_ModifierFlag));
        Input.SetKey(KeyCode.LeftControl, false);
        Input.EndFrame();
        Input.PressKey(KeyCode.X);
        CInput.Process();
        Assert.False(CInput.GetKeyDown(EKey.e_HideGui));          // the modifier is missing
        Input.EndFrame();

        Assert.Equal("Joy2Axis3", CInput.GetJoyAxisName(1, 2));
        Input.SetMouse(100, 100, false);
        Input.EndFrame();
        Input.SetMouse(96, 100, false);
        Assert.Equal(-1f, CInput.GetBinaryAxis("Mouse X"));
        Assert.Equal(0f, CInput.GetBinaryAxis("Mouse Y"));
        Input.EndFrame();
    }

    [Fact]
    public void ScannersReadAMenuText()
    {
        string Buf = CToo.RemoveComment("// Main\r\nitem Title   // the title\r\n{\r\n  text \"Main title\"\r\n\r\n  pos 640 100 Center\r\n"
            + "  /* not\r\n  read */ if $1 + 2 > 3\r\n}\r\n");
        Assert.Equal(new[] { "item Title", "{", "  text \"Main title\"", "  pos 640 100 Center", " if $1 + 2 > 3", "}" }, Buf.Split('\n'));

        int Offset = 0;
        Assert.Equal("item", CToo.GetString(Buf, ref Offset));
        Assert.Equal("Title", CToo.GetString(Buf, ref Offset));
        Assert.Equal("", CToo.GetString(Buf, ref Offset));          // the end of the line
        Offset = CToo.GoToNextLine(Buf, Offset);
        Assert.Equal(Offset, CToo.GetOpeningBracket(Buf, Offset));
        Offset = CToo.GoToNextLine(Buf, Offset);
        Assert.Equal("text", CToo.GetStringLower(Buf, ref Offset));
        Assert.Equal("Main title", CToo.GetString(Buf, ref Offset));
        Offset = CToo.GoToNextLine(Buf, Offset);
        Assert.Equal("pos", CToo.GetString(Buf, ref Offset));
        string[] Pos = CToo.GetToken(CToo.GetLine(Buf, ref Offset), ' ');
        Assert.Equal(new[] { "640", "100", "Center" }, Pos);
        Assert.Equal(640, CToo.ParseInt(Pos[0]));
        Offset = CToo.GoToNextLine(Buf, Offset);
        Assert.Equal("if", CToo.GetString(Buf, ref Offset));
        Assert.Equal("$1 + 2 > 3", CToo.GetString(Buf, ref Offset, false));   // an expression is one word
        Offset = CToo.GoToNextLine(Buf, Offset);
        Assert.Equal('}', CToo.GetChar(Buf, Offset));
        Assert.Equal(-1, CToo.GoToNextLine(Buf, Offset));
        Assert.Equal('\0', CToo.GetChar(Buf, Buf.Length));
    }

    [Fact]
    public void IniIsReadChangedAndSavedKeepingItsText()
    {
        string Dir = CTestGame.NewUserFolder();
        string Name = Path.Combine(Dir, "T.ini");
        File.WriteAllText(Name, "junk\r\n[Game]\r\nProfile = Default // c\r\n  Indented=1\r\nKey2\t=\tval x   \r\n\r\n[Other]\r\nA=1\r\n");
        var Ini = new CTooIni("T.ini");
        Assert.Equal("Default", Ini.GetString("Game", "Profile"));
        Assert.Equal("val x", Ini.GetString("Game", "Key2"));
        Assert.Equal("none", Ini.GetString("Game", "Indented", "none"));
        Assert.Null(Ini.FindSection("junk"));
        Ini.SetValue("Game", "Profile", "Other");
        Ini.SetValue("Game", "New", "abc");
        Ini.SetValue("Other", "A", 2.5);
        Ini.SetValue("NewSec", "K", "v//x");
        Assert.True(Ini.Save());
        string Text = File.ReadAllText(Name);
        Assert.StartsWith("junk\r\n[Game]\r\nNew\t\t=\tabc\r\nProfile = Other // c\r\n  Indented=1\r\nKey2\t=\tval x   \r\n\r\n[Other]\r\nA=2.5\r\n\r\n", Text);
        Assert.Contains("\r\n[NewSec]\r\nK\t\t=\tv\u2215\u2215x\r\n", Text);
        var Back = new CTooIni("T.ini");
        Assert.Equal(2.5, Back.GetDouble("Other", "A", 0));
        Assert.Equal("abc", Back.GetString("Game", "New"));

        File.WriteAllText(Path.Combine(Dir, "L.ini"), "[S]\nFlag\nNext = /* old */ 1\n");   // line feeds only, an entry without '='
        Assert.Equal("1", new CTooIni("L.ini").GetString("S", "Next"));
    }

    [Fact]
    public void IniOverloadsReadAndWrite()
    {
        string Dir = CTestGame.NewUserFolder();
        File.WriteAllText(Path.Combine(Dir, "G.ini"), "[Net]\r\nSvName=Host\r\n");
        CToo.m_Ini = new CTooIni("G.ini");
        Assert.Equal("Host", CToo.m_Ini.GetString("Net", "SvName"));
        Assert.Equal("", CToo.m_Ini.GetString("Net", "Missing"));
        CTooIni.CSection Section = CToo.m_Ini.FindSection("Net");
        Section.SetValue("SvName", "Other");
        Section.SetValue("SvPing", -1);                          // new entries go through CToo.m_Ini
        Section.SetValue("SvFull", true);
        Assert.True(CToo.m_Ini.Save());
        var Back = new CTooIni("G.ini");
        Assert.Equal("Other", Back.GetString("Net", "SvName"));
        Assert.Equal(-1, Back.GetInt("Net", "SvPing"));
        Assert.True(Back.GetBool("Net", "SvFull", false));
    }

    [Fact]
    public void InterpreterEvaluatesOperatorsVariablesIniAndFunctions()
    {
        string Dir = CTestGame.NewUserFolder();
        File.WriteAllText(Path.Combine(Dir, "E.ini"), "[Game]\r\nNum=2.5\r\n");
        CToo.m_Ini = new CTooIni("E.ini");
        var Var = new Dictionary<string, double> { { "a", 2 }, { "b", 3 } };
        Assert.Equal(7, CInterpreter.Eval("1+2*3", Var));
        Assert.Equal(5, CInterpreter.Eval("10-2-3", Var));
        Assert.Equal(2, CInterpreter.Eval("8/2/2", Var));
        Assert.Equal(7, CInterpreter.Eval("a*b+1", Var));
        Assert.Equal(1, CInterpreter.Eval("3>2&&1", Var));
        Assert.Equal(0, CInterpreter.Eval("a==b||0", Var));
        Assert.Equal(17, CInterpreter.Eval("0x10+1", Var));
        Assert.Equal(5, CInterpreter.Eval("{Game.Num}*2", Var));
        Assert.Equal(8, CInterpreter.Eval("(a+b)*(4-2)-2", Var));
        Assert.Equal(6, CInterpreter.Eval("3-(0-3)", Var));                  // a negative group after '-'
        File.WriteAllText(Path.Combine(Dir, "F.ini"), "[Game]\r\nNum=4\r\n");
        Assert.Equal(8, CInterpreter.Eval("{Game.Num}*2", Var, new CTooIni("F.ini")));    // the ini passed in

        Assert.Equal(3, CInterpreter.EvalTree("min(a,3)+1").GetValue(Var));
        Assert.Equal(5, CInterpreter.EvalTree("lerp(0,10,0.5)").GetValue(Var));
        Assert.Equal(3, CInterpreter.EvalTree("clamp(5,0,3)").GetValue(Var));
        Assert.Equal(2, CInterpreter.EvalTree("clamp(8,0,min(a,3))").GetValue(Var));
        Assert.Equal(2, CInterpreter.EvalTree("8/2/2").GetValue(Var));
        Assert.Equal(6, CInterpreter.EvalTree("floor({Game.Num})*b").GetValue(Var));
        Assert.Equal("yes", CInterpreter.EvalTree("ifelse(a>1,@yes,@no)").GetString());
        Assert.Equal("2x", CInterpreter.EvalTree("a:@x").GetString());
        Assert.Equal("xy", CInterpreter.EvalTree("x:y").GetString());         // two texts stay joined
    }

    [Fact]
    public void FileIsFoundInTheUserFolderElseInResources()
    {
        string Dir = CTestGame.NewUserFolder();
        string Shipped = CTooFile.ReadAllFile("Ini/Images.ini");
        Assert.StartsWith("// Images", Shipped);
        Directory.CreateDirectory(Path.Combine(Dir, "Ini"));
        File.WriteAllText(Path.Combine(Dir, "Ini", "Images.ini"), "[Mine]");
        Assert.Equal("[Mine]", CTooFile.ReadAllFile("Ini/Images.ini"));
        Assert.Null(CTooFile.ReadAllFile("Ini/None.ini"));
    }

    static double D(CTooFloat f) { return f.m_f / 4294967296.0; }
    static void Near(double Expected, CTooFloat Actual) { Assert.InRange(Math.Abs(D(Actual) - Expected), 0, 1e-6 * Math.Max(1, Math.Abs(Expected))); }

    [Fact]
    public void TooFloatComputesAsTheDoublesItStandsFor()
    {
        double[] Values = { 3.25, -1.5, 0.001, 1234.5, -7, 0.1 };
        foreach (double x in Values)
            foreach (double y in Values)
            {
                CTooFloat a = CTooFloat.NewChecked((float)x), b = CTooFloat.NewChecked((float)y);
                double fx = D(a), fy = D(b);
                Near(fx + fy, a + b);
                Near(fx - fy, a - b);
                Near(fx * fy, a * b);
                Near(fx / fy, a / b);
                Assert.Equal(fx < fy, a < b);
                Assert.Equal(fx >= fy, a >= b);
            }
        Assert.Equal(0.25f, CTooFloat.Percent(25).GetFloatChecked());
        Near(-0.005, CTooFloat.Permil(-5));
        Assert.Equal(3.141593f, CTF.m_Pi.GetFloatChecked(), 6);
        Assert.True(-CTF.m_Half * 4 == -2);
        Near(Math.Sqrt(2), CMath.Sqrt(2));
        Assert.Equal("-2.5", (CTF.m_Half - 3).ToString());
    }

    [Fact]
    public void FpsMeasuresTheRateOverItsPeriod()
    {
        PlayerLoop.Reset();
        Application.targetFrameRate = 40;
        var Fps = new SFps(0.5f);
        int Frames = 0;
        do
        {
            PlayerLoop.RunFrame();
            Frames++;
        }
        while (!Fps.Update() && Frames < 100);
        Application.targetFrameRate = -1;
        Assert.Equal(20, Frames);
        Assert.Equal(40f, Fps.Get(), 2);

        var Watch = new CStopwatch();       // the game's timer: StartIfNeeded starts its own watch once
        Assert.True(Watch.StartIfNeeded());
        Assert.True(Watch.IsRunning());
        Assert.False(Watch.StartIfNeeded());
    }
}
