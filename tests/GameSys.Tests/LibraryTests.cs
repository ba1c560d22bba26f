using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using UnityEngine;
using Xunit;

// A class graph for CClassCopyGenerator (the generated code names the types from outside).
public class CCopyGraph
{
    public int m_Score;
    public string m_Name;
    public int[] m_Counts = new int[3];
    public CCopyPart m_Part = new CCopyPart();
    public CCopyPart[] m_Parts = { new CCopyPart(), new CCopyPart() };
    public SCopyPair[] m_Pairs = new SCopyPair[2];
    public CCopyPart[] m_Spare = { new CCopyPart() };
    public CCopyPart[][] m_Rows = { new[] { new CCopyPart() } };
}
public class CCopyPart { public float m_Weight; }
public struct SCopyPair { public int m_A; }

public class LibraryTests
{
    static string CaptureLog(Action Run)
    {
        TextWriter Old = Console.Error;
        var Log = new StringWriter();
        Console.SetError(Log);
        try { Run(); } finally { Console.SetError(Old); }
        return Log.ToString();
    }

    [Fact]
    public void BicubicScaleFollowsAGradientAndMipmapsOddSizes()
    {
        var Src = new Texture2D(8, 4, TextureFormat.RGBA32, false);
        var Pixels = new Color[32];
        for (int i = 0; i < 32; i++)
            Pixels[i] = new Color((i % 8) / 8f, 0.5f, 0.25f, 1f);
        Src.SetPixels(Pixels);

        // A linear ramp stays linear inside the image: half size samples between two source pixels.
        Texture2D Half = Src.Scale(0.5f);
        Assert.Equal(1f, Half.GetPixels()[5].a);       // without alpha the result is opaque
        Assert.Equal(4, Half.width);
        Assert.Equal(2, Half.height);
        Assert.Equal(2.5f / 8f, Half.GetPixels()[5].r, 4);
        Assert.Equal(0.5f, Half.GetPixels()[5].g, 4);
        Texture2D Double = Src.Scale(2f);
        Assert.Equal(2.5f / 8f, Double.GetPixels()[3 * 16 + 5].r, 4);

        // Odd sizes: 6x5 has the mips 3x2 and 1x1, each made from the level above.
        var Odd = new Texture2D(6, 5, TextureFormat.RGBA32, true);
        var Color = new Color(0.2f, 0.4f, 0.6f, 1f);
        Odd.SetPixels(Enumerable.Repeat(Color, 30).ToArray());
        Odd.CreateBicubicMipmap(true);
        Assert.Equal(3, Odd.mipmapCount);
        Assert.Equal(0.4f, Odd.GetPixels(1)[5].g, 4);
        Assert.Equal(0.6f, Odd.GetPixels(2)[0].b, 4);
    }

    [Fact]
    public void ClassCopyGeneratorEmitsCopiesThatCompileAndCompareReportsChanges()
    {
        string Source = CClassCopyGenerator.CreateStatic(typeof(CCopyGraph));
        Assert.Contains("static internal void Copy(this CCopyPart Dst, CCopyPart Src)", Source);

        var Refs = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
            .Append(typeof(CCopyGraph).Assembly.Location).Distinct().Select(p => MetadataReference.CreateFromFile(p));
        var Compilation = CSharpCompilation.Create("Copy", new[] { CSharpSyntaxTree.ParseText("using System;\n" + Source) }, Refs,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        var Dll = new MemoryStream();
        var Result = Compilation.Emit(Dll);
        Assert.True(Result.Success, string.Join("\n", Result.Diagnostics) + "\n" + Source);
        MethodInfo Copy = Assembly.Load(Dll.ToArray()).GetType("CPredictionCopy")
            .GetMethod("Copy", BindingFlags.Static | BindingFlags.NonPublic, new[] { typeof(CCopyGraph), typeof(CCopyGraph) });

        var Src = new CCopyGraph { m_Score = 7, m_Name = "src", m_Counts = new[] { 1, 2, 3 } };
        Src.m_Part.m_Weight = 0.5f;
        Src.m_Parts[1].m_Weight = 2f;
        Src.m_Pairs[1].m_A = 9;
        var Dst = new CCopyGraph();
        CCopyPart DstPart = Dst.m_Part;
        Copy.Invoke(null, new object[] { Dst, Src });
        Assert.Equal(7, Dst.m_Score);
        Assert.Equal("src", Dst.m_Name);
        Assert.Equal(new[] { 1, 2, 3 }, Dst.m_Counts);
        Assert.Same(DstPart, Dst.m_Part);               // copied into, not shared
        Assert.Equal(0.5f, Dst.m_Part.m_Weight);
        Assert.NotSame(Src.m_Parts[1], Dst.m_Parts[1]);
        Assert.Equal(2f, Dst.m_Parts[1].m_Weight);
        Assert.Equal(9, Dst.m_Pairs[1].m_A);
        Src.m_Counts[0] = 5;
        Assert.Equal(1, Dst.m_Counts[0]);

        Src.m_Spare = null;                             // null arrays and rows are walked past
        Src.m_Rows[0] = null;
        List<object> Saved = CClassCopyGenerator.CompareEverything(Src);
        Src.m_Parts[1].m_Weight = 3f;
        Src.m_Pairs[0].m_A = 4;
        string Log = CaptureLog(() => CClassCopyGenerator.CompareEverything(Src, Saved));
        Assert.Contains(".CCopyGraph.CCopyPart[1]->m_Weight : '3' isn't '2'", Log);
        Assert.Contains(".CCopyGraph.SCopyPair[0]->m_A : '4' isn't '0'", Log);
        Assert.Equal(2, Log.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
    }

    [Fact]
    public void PerfTestFindsEveryStringAndMemoryCountsAnAllocation()
    {
        CToo.m_Random.SetSeed(11, 22, 33);
        string Log = CaptureLog(CPerfTest.Go);
        for (int n = 0; n < 4; n++)
            Assert.Matches("Run " + n + ": .* ms \\(Total = 100000\\)", Log);

        // CMemory is internal to the game's assembly.
        MethodInfo GetUsedMemory = typeof(CToo).Assembly.GetType("CMemory").GetMethod("GetUsedMemory");
        float Before = (float)GetUsedMemory.Invoke(null, null);
        byte[] Big = new byte[64 << 20];
        float After = (float)GetUsedMemory.Invoke(null, null);
        GC.KeepAlive(Big);
        Assert.InRange(After - Before, 63f, 66f);
    }

    [Fact]
    public void SinTablesLoadFromTheShippedData()
    {
        CTestGame.NewUserFolder();
        CTF.LoadSin();
        Assert.Equal(CTF.m_1, CTF.Sin(1024));
        Assert.Equal(CTF.m_1, CTF.Cos(0));
        Assert.Equal(-Math.Sqrt(0.5), CTF.Sin(-512).GetFloatChecked(), 6);
        Assert.Equal(-1.0, CTF.Cos(4096 + 2048).GetFloatChecked(), 6);
        Assert.Equal(0.0, CTF.m_Acos[2000].GetFloatChecked(), 6);                   // acos(1)
        Assert.Equal(CTF.m_Pi.GetFloatChecked() / 2, CTF.m_Acos[1000].GetFloatChecked(), 6);
        Assert.Equal(Math.PI / 3, CTF.m_Acos[1500].GetFloatChecked(), 6);           // acos(0.5)
    }

    // v rotated by Angle (radians) around the unit Axis (Rodrigues' formula).
    static double[] Rotate(double[] v, double[] k, double Angle)
    {
        double c = Math.Cos(Angle), s = Math.Sin(Angle), d = k[0] * v[0] + k[1] * v[1] + k[2] * v[2];
        double[] Cross = { k[1] * v[2] - k[2] * v[1], k[2] * v[0] - k[0] * v[2], k[0] * v[1] - k[1] * v[0] };
        return Enumerable.Range(0, 3).Select(i => v[i] * c + Cross[i] * s + k[i] * d * (1 - c)).ToArray();
    }

    [Fact]
    public void FixedPointMatricesMatchTheFloatOnesAndRotateAroundAnAxis()
    {
        CTestGame.NewUserFolder();
        CTF.LoadSin();
        CMatTF M = new CMatTF(300, 700, 1500, true).Multiply(new CMatTF(100, 2000, 50, false));
        CMat3D F = new CMat3D(300, 700, 1500, true).Multiply(new CMat3D(100, 2000, 50, false));
        SPointTF V = new SPointTF(CTF.m_Half, 2, -1) * M;
        CPositionF Vf = F * new CPositionF(0.5f, 2f, -1f);
        for (int i = 0; i < 3; i++)
            Assert.Equal(Vf[i], V[i].GetFloatChecked(), 4);

        // A turn of 512 (45 degrees) is applied as -45 degrees around the axis (2,1,2)/3.
        double[] Expected = Rotate(new[] { 1.0, 0.0, 0.0 }, new[] { 2 / 3.0, 1 / 3.0, 2 / 3.0 }, -Math.PI / 4);
        var Rf = new CMat3D();
        Rf.RotationAxis(new CPositionF(2 / 3f, 1 / 3f, 2 / 3f), 512);
        CPositionF Pf = Rf * new CPositionF(1, 0, 0);
        var Rt = new CMatTF();
        Rt.RotationAxis(new SPointTF(CTF.Pmo(666667), CTF.Pmo(333333), CTF.Pmo(666667)), 512);
        SPointTF Pt = Rt * new SPointTF(1, 0, 0);
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(Expected[i], Pf[i], 4);
            Assert.Equal(Expected[i], Pt[i].GetFloatChecked(), 4);
        }
        Assert.Equal(1.0, Pt.Norme().GetFloatChecked(), 4);
    }

    [Fact]
    public void GeometryValueTypesCompute()
    {
        var a = new CPositionF(1, 2, 3);
        var b = new CPositionF(4, 5, 6);
        Assert.Equal(32f, a * b);
        Assert.True((a ^ b) == new CPositionF(-3, 6, -3));
        Assert.Equal(5f, new CPositionF(0, 3, 4).Normalize());

        var p = new CPoint3DR { x = 1, u = 2 };
        p.t.z = 3;
        var q = new CPoint3DR().CopyFrom(p);
        p.t.z = 4;
        Assert.Equal(3f, q.t.z);
        Assert.Equal(1f, q.x);
        Assert.Equal(2f, q.u);

        var r = new CRectangleTF(0, 0, 10, 10);
        var s = new CRectangleTF(5, CTF.m_Half, 20, 8);
        CRectangleTF And = r & s;
        Assert.True(And.xl == 5 && And.yu == CTF.m_Half && And.xr == 10 && And.yd == 8);
        Assert.True(And.In(5, 1) && !And.In(10, 1));
        Assert.False(new CRectangleTF(0, 0, 1, 1).And(new CRectangleTF(2, 2, 3, 3)));
        Assert.True((r | s).GetWidth() == 20);

        var Ang = new CAngle3D(10, 20, 30);
        Assert.True((Ang + Ang) * 0.5f == Ang);
        Assert.True((Ang - new CAngle3D(10, 0, 0)) / 2 == new CAngle3D(0, 10, 15));
    }

    [Fact]
    public void ByteBufferQuantisesVectorsAndQuaternions()
    {
        var Buffer = new CByteBuffer(14);
        CByteBuffer.SetBaseOffset(0);
        Buffer.SetVec3(new Vector3(1.5f, -2.25f, 300f), 100f);
        Quaternion q = Quaternion.Euler(30f, -60f, 10f);
        Buffer.SetQuaternion(q);
        CByteBuffer.SetStreamingOffset(0);
        Vector3 v = Buffer.GetVec3(0.01f);
        Quaternion r = Buffer.GetQuaternion();
        Assert.Equal(1.5f, v.x, 4);
        Assert.Equal(-2.25f, v.y, 4);
        Assert.Equal(300f, v.z, 4);
        float[] Diff = { q.x - r.x, q.y - r.y, q.z - r.z, q.w - r.w };
        Assert.All(Diff, d => Assert.InRange(Mathf.Abs(d), 0f, 1f / 32767f));     // truncated to 1/32767
        Assert.Equal(-225, Buffer.GetShort(2, false));
    }

    [Fact]
    public void BinaryFileValuesChunksAndRandomStateComeBack()
    {
        string Dir = CTestGame.NewUserFolder();
        string Name = Path.Combine(Dir, "State.bin");
        var Random = new CRandom();
        Random.SetSeed(5, 6, 7);
        Random.Get();
        CTooFile Fp = CTooFile.Create(Name);
        Fp.WriteInt(-42);
        Fp.WriteTF(CTF.m_Pi);
        Fp.Write(new Vector3(1f, 2f, 3f));
        Fp.Write(new Quaternion(0.1f, 0.2f, 0.3f, 0.9f));
        Fp.WriteString("Name");
        Fp.Write(new byte[] { 9, 8 });
        Fp.WriteChunk(7, 3, new byte[] { 1, 2, 3 });
        Fp.WriteChunk(8, 2, new byte[] { 4, 5 });
        Fp.WriteUShort(0);
        Random.Save(Fp);
        new SPointTF(1, -2, CTF.m_Quarter).Save(Fp);
        Fp.Close();

        Fp = CTooFile.Open(Name, FileAccess.Read);
        Assert.Equal(-42, Fp.ReadInt());
        Assert.Equal(CTF.m_Pi, Fp.ReadTF());
        Assert.Equal(new Vector3(1f, 2f, 3f), Fp.ReadVector3());
        Assert.Equal(0.9f, Fp.ReadQuaternion().w);
        Assert.Equal("Name", Fp.ReadString());
        Assert.Equal(new byte[] { 9, 8 }, Fp.ReadBytes());
        ushort Id = 0;
        int Size = 0;
        var Data = new byte[2];
        Assert.Equal(2, Fp.ReadChunk(ref Id, ref Size, Data));       // the third byte is skipped
        Assert.True(Id == 7 && Size == 3 && Data[1] == 2);
        Assert.True(Fp.GetChunkInfo(out Id, out Size, out int Version) && Id == 8 && Size == 2 && Version == 0);
        Fp.ReadBytes(2);
        Assert.Equal(0, Fp.ReadChunk(ref Id, ref Size, Data));
        Assert.Equal(0, Id);
        var Loaded = new CRandom();
        Loaded.Load(Fp, 0);
        var Point = new SPointTF();
        Point.Load(Fp);
        Fp.Close();
        Assert.True(Point == new SPointTF(1, -2, CTF.m_Quarter));
        Assert.Equal(Random.m_Call, Loaded.m_Call);
        Assert.Equal(Random.GetInt32(), Loaded.GetInt32());
    }

    [Fact]
    public void SoundEngineStateIsSavedAndLoaded()
    {
        string Dir = CTestGame.NewUserFolder();
        Directory.CreateDirectory(Path.Combine(Dir, "Sounds"));
        SoundTests.WriteOgg(Path.Combine(Dir, "Sounds", "Hit.ogg"), 10);
        CToo.m_Ini = new CTooIni();
        CSoundEngine.Init(2);
        AudioClip Clip = CSoundEngine.LoadClip("Hit");
        CSoundEngine.m_WwwLoader = null;
        CSoundEngine.Play(Clip, "Ball", "Hit", null, new Vector3(1, 2, 3), null, 0.5f);
        CSoundEngine.CChannel Channel = CSoundEngine.m_Channel[0];
        Assert.True(Channel.IsBusy());

        string Name = Path.Combine(Dir, "Sound.sav");
        CTooFile Fp = CTooFile.Create(Name);
        CSoundEngine.Save(Fp);
        Fp.Close();
        Channel.Stop();
        Channel.m_AudioSource.volume = 1f;
        Channel.m_AudioSource.clip = null;
        Channel.m_AudioSourceObj.transform.localPosition = Vector3.zero;

        Fp = CTooFile.Open(Name, FileAccess.Read);
        CSoundEngine.Load(Fp);
        Fp.Close();
        Assert.True(Channel.m_AudioSource.isPlaying);
        Assert.EndsWith("Sounds/Hit.ogg", Channel.m_AudioSource.clip.name);
        Assert.Equal("Ball", Channel.m_ObjName);
        Assert.Equal(0.5f, Channel.m_AudioSource.volume);
        Assert.Equal(new Vector3(1, 2, 3), Channel.m_AudioSourceObj.transform.localPosition);
        Assert.False(CSoundEngine.m_Channel[1].IsBusy());
    }

    // A PNG header of the given size (the stand-in reads the size only).
    static void WritePng(string Dir, string Name, int Size)
    {
        var Data = new byte[24];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }.CopyTo(Data, 0);
        Data[19] = (byte)Size;
        Data[23] = (byte)Size;
        File.WriteAllBytes(Path.Combine(Dir, Name + ".png"), Data);
    }

    [Fact]
    public void TextureCacheKeepsTheLastUsedAndFreesTheOldest()
    {
        string Dir = CTestGame.NewUserFolder();
        foreach (string Name in new[] { "A", "B", "C" })
            WritePng(Dir, Name, 4);
        var Cache = new CTextureCache(2);
        Texture2D A = Cache.Load("A", false), B = Cache.Load("B", false);
        Assert.Equal(4, A.width);
        Assert.Same(A, Cache.Load("A", false));
        Texture2D C = Cache.Load("C", false);                  // B is the oldest
        PlayerLoop.RunFrame();
        Assert.True(B == null);                                 // destroyed
        Assert.Same(A, Cache.Load("A", false));
        Assert.Same(C, Cache.Load("C", false));
        Assert.NotSame(B, Cache.Load("B", false));              // loaded again, in A's place
        Assert.NotSame(A, Cache.Load("A", false));
    }

    [Fact]
    public void ImageCacheReleasesTheOldestImage()
    {
        string Dir = CTestGame.NewUserFolder();
        Directory.CreateDirectory(Path.Combine(Dir, CImage.m_BasePath));
        foreach (string Name in new[] { "A", "B", "C" })
            WritePng(Path.Combine(Dir, CImage.m_BasePath), Name, 8);
        if (CImage.m_HasAlpha.Count == 0)
            CImage.StaticInit();
        var Cache = new CImageCache(2);
        CImage A = Cache.Load("A"), B = Cache.Load("B");
        Assert.Same(A, Cache.Load("A"));
        Assert.Equal(1, A.m_Count);
        Cache.Load("C");
        Assert.Equal(0, B.m_Count);
        Assert.False(CImage.m_All.ContainsKey("B"));
        Assert.True(CImage.m_All.ContainsKey("A"));
        Cache.Uninit();
        Assert.False(CImage.m_All.ContainsKey("A"));
    }
}
