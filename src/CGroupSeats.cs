/*
 * Keeps stadium and seat references with helpers for zone names: a test for the side zones and a
 * case-insensitive lookup among a transform's children, plus small holders for seat-group and zone
 * data.
 */
using System;
using UnityEngine;

public class CGroupSeats : MonoBehaviour
{
	public Transform m_StadiumRoot;
	public GameObject m_SeatRoot;
	
	bool IsSide(string ZoneRoot) => ZoneRoot == "L" || ZoneRoot == "R";

	/// <summary>
	/// Searches only direct children, not deeper ones, and returns the first match in child order,
	/// or null.
	/// </summary>
	Transform FindInChildren(Transform t, string Name)
	{
		Name = Name.ToLowerInvariant();

		for (int i = 0; i < t.childCount; i++)
		{
			var child = t.GetChild(i);

			if (child.name.ToLowerInvariant() == Name)
			{
				return child;
			}
		}

		return null;
	}

	static string[] m_ZoneList = new string[] {
		"B", "F", "L", "R"
	};

	class CSeatGroup
	{
		internal GameObject m_Go;
		internal bool m_Grouped;
	}

	class CZone
	{
		internal GameObject m_Source;
		internal GameObject m_To;
		internal Bounds m_Bound;
		internal Vector3 m_Pos;
	}
}
