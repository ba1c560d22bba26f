using System;
using UnityEngine;
using OPS.Obfuscator.Attribute;

[DoNotObfuscateClass]
public class CAnimList : MonoBehaviour
{
	public CAnimInfo[] m_List;
	/// <summary>
	/// Not serialized, so the inspector neither shows nor saves it.
	/// </summary>
	[NonSerialized]
	public AssetBundle m_AssetBundle;

	[Serializable]
	public class CAnimInfo
	{
		public string m_Name;
		public AnimationClip m_Strike;
		public bool m_Hidden;
		public string m_Info = String.Empty;
		public string m_Speed = String.Empty;
		public string m_Author = String.Empty;
		public string m_Acceleration = String.Empty;
	}
}
