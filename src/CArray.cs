using System;
using System.Collections.Generic;
using UnityEngine;

public static class CArray
{
	/// <summary>
	/// Shallow copy: null gives null, and reference-type elements are shared with the source.
	/// </summary>
	public static T[] Duplicate<T>(this T[] MyArray)
	{
		if (MyArray == null)
			return null;
		T[] l_Result = new T[MyArray.Length];
		MyArray.CopyTo(l_Result, 0);
		return l_Result;
	}

	/// <summary>
	/// Every cell gets its own new T; a plain new T[m, n] would leave reference cells null.
	/// </summary>
	public static T[,] NewMD<T>(int m, int n) where T : new()
	{
		T[,] l_Result = new T[m, n];
		for (int i = 0; i < m; ++i)
			for (int j = 0; j < n; ++j)
				l_Result[i, j] = new T();
		return l_Result;
	}

	public static T[,,] NewMD<T>(int l, int m, int n) where T : new()
	{
		T[,,] l_Result = new T[l, m, n];
		for (int x = 0; x < l; ++x)
			for (int i = 0; i < m; ++i)
				for (int j = 0; j < n; ++j)
					l_Result[x, i, j] = new T();
		return l_Result;
	}

	public static T[] New<T>(int n, bool WarnIfSlow=true) where T : new()
	{
		double l_ms = CToo.m_StopWatch.GetElapsedMs();
		T[] l_Result = new T[n];
		for (int i = 0; i < n; ++i)
			l_Result[i] = new T();
		return l_Result;
	}

	/// <summary>
	/// With ForBaseType true (the default) only the rows are allocated and cells keep default
	/// values; pass false for reference types to construct each cell.
	/// </summary>
	public static T[][] New<T>(int m, int n, bool ForBaseType = true) where T : new()
	{
		T[][] l_Result = new T[m][];
		for (int i = 0; i < m; ++i)
		{
			l_Result[i] = new T[n];
			if (!ForBaseType)
				for (int j = 0; j < n; ++j)
					l_Result[i][j] = new T();
		}
		return l_Result;
	}

	public static T[][][] New<T>(int l, int m, int n, bool ForBaseType = true) where T : new()
	{
		T[][][] l_Result = new T[l][][];
		for (int x = 0; x < l; ++x)
		{
			l_Result[x] = new T[m][];
			for (int i = 0; i < m; ++i)
			{
				l_Result[x][i] = new T[n];
				if (!ForBaseType)
					for (int j = 0; j < n; ++j)
						l_Result[x][i][j] = new T();
			}
		}
		return l_Result;
	}

	public static T[][][][] New<T>(int o, int l, int m, int n, bool ForBaseType = true) where T : new()
	{
		T[][][][] l_Result = new T[o][][][];
		for (int p = 0; p < o; ++p)
		{
			l_Result[p] = new T[l][][];
			for (int x = 0; x < l; ++x)
			{
				l_Result[p][x] = new T[m][];
				for (int i = 0; i < m; ++i)
				{
					l_Result[p][x][i] = new T[n];
					if (!ForBaseType)
						for (int j = 0; j < n; ++j)
							l_Result[p][x][i][j] = new T();
				}
			}
		}
		return l_Result;
	}

	public static T[][][][][] New<T>(int p, int o, int l, int m, int n, bool ForBaseType = true) where T : new()
	{
		T[][][][][] l_Result = new T[p][][][][];
		for (int q = 0; q < p; ++q)
		{
			l_Result[q] = new T[o][][][];
			for (int p2 = 0; p2 < o; ++p2)
			{
				l_Result[q][p2] = new T[l][][];
				for (int x = 0; x < l; ++x)
				{
					l_Result[q][p2][x] = new T[m][];
					for (int i = 0; i < m; ++i)
					{
						l_Result[q][p2][x][i] = new T[n];
						if (!ForBaseType)
							for (int j = 0; j < n; ++j)
								l_Result[q][p2][x][i][j] = new T();
					}
				}
			}
		}
		return l_Result;
	}

	/// <summary>
	/// A negative Size (the default) fills the whole array; a Size above Length throws.
	/// </summary>
	public static void Fill<T>(this T[] MyArray, T Value, int Size=-1)
	{
		if (Size < 0) Size = MyArray.Length;
		for (int i = 0; i < Size; ++i)
			MyArray[i] = Value;
	}

	public static void Fill<T>(this T[,] MyArray, T Value)
	{
		int m = MyArray.GetLength(0), n = MyArray.GetLength(1);
		for (int i = 0; i < m; ++i)
			for (int j = 0; j < n; ++j)
				MyArray[i, j] = Value;
	}

	public static void Fill<T>(this T[,,] MyArray, T Value)
	{
		int l = MyArray.GetLength(0), m = MyArray.GetLength(1), n = MyArray.GetLength(2);
		for (int x = 0; x < l; ++x)
			for (int i = 0; i < m; ++i)
				for (int j = 0; j < n; ++j)
					MyArray[x, i, j] = Value;
	}

	public static void Fill<T>(this T[,,,] MyArray, T Value)
	{
		int l = MyArray.GetLength(0), m = MyArray.GetLength(1), n = MyArray.GetLength(2), o = MyArray.GetLength(3);
		for (int p = 0; p < l; ++p)
			for (int x = 0; x < m; ++x)
				for (int i = 0; i < n; ++i)
					for (int j = 0; j < o; ++j)
						MyArray[p, x, i, j] = Value;
	}

	/// <summary>
	/// Rows may differ in length, but a null row throws.
	/// </summary>
	public static void Fill2d<T>(this T[][] MyArray, T Value)
	{
		int m = MyArray.Length;
		for (int i = 0; i < m; ++i)
			MyArray[i].Fill(Value);
	}

	public static void Fill3d<T>(this T[][][] MyArray, T Value)
	{
		int l = MyArray.Length;
		for (int p = 0; p < l; ++p)
			MyArray[p].Fill2d(Value);
	}

	public static void Clear<T>(this T[] MyArray)
	{
		Array.Clear(MyArray, 0, MyArray.Length);
	}

	public static void Clear<T>(this T[][] MyArray)
	{
		int m = MyArray.Length;
		// An empty outer array returns at once; any null row throws.
		if (m == 0) return;
		for (int i = 0; i < m; ++i)
			Array.Clear(MyArray[i], 0, MyArray[i].Length);
	}

	public static void Clear<T>(this T[][][] MyArray)
	{
		int l = MyArray.Length;
		if (l == 0) return;
		for (int i = 0; i < l; ++i)
			MyArray[i].Clear();
	}

	public static void Clear<T>(this T[,] MyArray)
	{
		// Length of a multidimensional array counts all cells (3×4 gives 12), so one call clears
		// everything.
		Array.Clear(MyArray, 0, MyArray.Length);
	}

	public static void Clear<T>(this T[,,] MyArray)
	{
		Array.Clear(MyArray, 0, MyArray.Length);
	}

	public static void Clear<T>(this T[,,,] MyArray)
	{
		Array.Clear(MyArray, 0, MyArray.Length);
	}

	public static void CopyFrom<T>(this T[] MyArray, T[] Other, int Index=0)
	{
		// Copies Other into MyArray starting at Index; Index + Other.Length must not exceed
		// MyArray.Length.
		Other.CopyTo(MyArray, Index);
	}

	public static void CopyFrom<T>(this T[][] MyArray, T[][] Other, int Index=0)
	{
		// The row count comes from MyArray, so Other needs at least as many rows.
		int m = MyArray.Length;
		for (int i = 0; i < m; ++i)
			Other[i].CopyTo(MyArray[i], Index);
	}

	/// <summary>
	/// Same as New&lt;T&gt;(n) for this type: every slot holds a distinct new instance.
	/// </summary>
	public static CCodeText[] NewCCodeText(int n)
	{
		CCodeText[] l_Result = new CCodeText[n];
		for (int i = 0; i < n; i++)
			l_Result[i] = new CCodeText();
		return l_Result;
	}

	public static CMenu[] NewCMenu(int n)
	{
		CMenu[] l_Result = new CMenu[n];
		for (int i = 0; i < n; ++i)
			l_Result[i] = new CMenu();
		return l_Result;
	}

	public static CVarFont[] NewSVarFont(int n)
	{
		CVarFont[]l_Result = new CVarFont[n];
		for (int i = 0; i < n; ++i)
			l_Result[i] = new CVarFont();
		return l_Result;
	}

	public static CGraphicItem[] NewCGraphicItem(int n)
	{
		CGraphicItem[] l_Result = new CGraphicItem[n];
		for (int i = 0; i < n; i++)
			l_Result[i] = new CGraphicItem();
		return l_Result;
	}

	public static CGui.CScreenConfig[] NewCScreenConfig(int n)
	{
		CGui.CScreenConfig[] l_Result = new CGui.CScreenConfig[n];
		for (int i = 0; i < n; ++i)
			l_Result[i] = new CGui.CScreenConfig();
		return l_Result;
	}

	public static CImageCache.CCache[] NewCImageCacheCCache(int n)
	{
		CImageCache.CCache[] l_Result = new CImageCache.CCache[n];
		for (int i = 0; i < n; ++i)
			l_Result[i] = new CImageCache.CCache();
		return l_Result;
	}

	public static string[][] NewString(int m, int n)
	{
		// Rows are allocated but every string in them is null.
		string[][] l_Result = new string[m][];
		for (int i = 0; i < m; ++i)
			l_Result[i] = new string[n];
		return l_Result;
	}
};
