/*
 * Holds rules and geometry helpers for seat objects. CReplace and CRecreate are serialized rule
 * entries, and CRecreate.Match picks objects by parent and object name or by material name.
 * CPlaneSeat builds a flat quad standing for a row of seats, and its Match lets a built quad be
 * reused for near-equal parameters. CountSeatInPlane estimates how many seats a textured mesh
 * shows from the U span along the lower edge of each triangle.
 */
using UnityEngine;
using System;






public class CCreateSeats : MonoBehaviour {

	public GameObject m_Source;
	public string m_SaveMeshPath;
	public Vector3 m_SeatForward = new Vector3(0, 0, -1);
	public float m_PlaneSeatRotY = 180;
	public float m_FindDistance = 1; //Distance searching for nearby seat objects and main lines
	[Tooltip("Max angle from the court center before a seat is not considered anymore to be looking in the correct direction")]
	public float m_AngleSeatBack = 30;
	public float m_Density = 1;
	public float m_DistanceForDensityCheck = 1;
	public CReplace[] m_Replace;
	public CRecreate[] m_Recreate;
	public int m_MaxSeatPerGroup = 80;

	[Serializable]
	public class CReplace
	{
		public string m_IfParentNameContains;
		public string m_IfNameContains;
		[Tooltip("If zero, then it's loaded from the linked prefab rotation, if any")]
		public Vector3 m_AngleAdd;
		[Tooltip("If on, then AngleAdd is used as quaternion to transform the original seat rotation, then the resulting Euler angles are used\nIf off, then AngleAdd is added to the original seat Euler angles.")]
		public bool m_QuaternionMultiplyInsteadOfEulerAdd  ;
		public Mesh m_NewMesh;
		public Material m_NewMaterial;
		public float m_MaxY = -1;
		public GameObject m_NewObject;
		internal Quaternion m_RotationToGetUpAxis = Quaternion.identity;
	}

	[Serializable]
	public class CRecreate
	{
		public string m_IfParentNameContains;
		public string m_IfNameContains;
		public int m_NewSeatWidthInMm;
		public int m_SeatIndexInTexture;
		public Material m_NewMaterial;
		public string m_IfMaterialContains = "ChairFake-" ;
		public int m_NbChairPerRow = 6;

		/// <summary>
		/// Lowercases both name filters and resets a non-positive chairs-per-row count to 6.
		/// </summary>
		public void Clean()
		{
			m_IfParentNameContains = m_IfParentNameContains.ToLowerInvariant();
			m_IfNameContains = m_IfNameContains.ToLowerInvariant();
			if( m_NbChairPerRow <= 0 )
			{
				Debug.LogWarningFormat("Invalid NbChairPerRow '{0}' ; changing it to 6", m_NbChairPerRow );
				m_NbChairPerRow = 6;
			}
		}

		public bool Match( string ParentName , string ObjName , string MaterialName )
		{
			// Because && binds tighter than ||, a match is either both name filters holding, where
			// an empty filter always holds, or the material name containing a non-empty material
			// filter.
			return
				(m_IfParentNameContains.Length == 0 || ParentName.Contains(m_IfParentNameContains))
				&& (m_IfNameContains.Length == 0 || ObjName.Contains(m_IfNameContains))
				|| (m_IfMaterialContains.Length != 0 && MaterialName.Contains(m_IfMaterialContains))
				;
		}

	}



	CChainList m_PlaneSeatBank;
	CChainList m_TwistedSeat;
	CChainList m_DisorientedSeat;
	float m_FindSquarredDistance;

	class CPlaneSeat : CChainElement
	{
		public Mesh m_Mesh;
		public int m_NbSeat;
		public int m_MillimeterPerSeat;
		public int m_Height;
		public float m_MinV;
		public float m_MaxV;

		public CPlaneSeat( int NbSeat , int MillimeterPerSeat , int Height , float MinV , float MaxV )
		{
			m_NbSeat = NbSeat;
			m_MillimeterPerSeat = MillimeterPerSeat;
			m_Height = Height;
			m_MinV = MinV;
			m_MaxV = MaxV;

			Vector3[] Vertices = new Vector3[4];
			Vector3[] Normals = new Vector3[4];
			Vector2[] UVs = new Vector2[4];

			// Sizes are in millimetres, turned into metres. Example: 6 seats at 500 mm give
			// HalfSeatsX 1.5, a quad 3 m wide.
			float HalfSeatsX = 0.5f * m_NbSeat * m_MillimeterPerSeat * 0.001f;
			float HalfSeatsY = 0.5f * m_Height * 0.001f;

			Vertices[0].x = Vertices[3].x = -HalfSeatsX;
			Vertices[1].x = Vertices[2].x = HalfSeatsX;
			// U runs from 0 to NbSeat, one texture repeat per seat across the quad.
			UVs[1].x = UVs[2].x = NbSeat;
			Vertices[0].y = Vertices[1].y = HalfSeatsY;
			// The top edge takes MinV and the bottom edge MaxV.
			UVs[0].y = UVs[1].y = MinV;
			Vertices[2].y = Vertices[3].y = -HalfSeatsY;
			UVs[2].y = UVs[3].y = MaxV;

			for( int i = 0 ; i < Normals.Length ; i++ )
			{
				// Every normal points along +z.
				Normals[i].z = 1;
				Normals[i].Normalize();
			}

			// Corners run top-left, top-right, bottom-right, bottom-left, and triangles 0,3,1 and
			// 1,3,2 cover the quad. The name encodes the parameters, e.g. 6 seats, 500 mm, height
			// 800, V 0.25 to 0.75 gives MultiSeatPlane.6x500x800.25-75.
			m_Mesh = new Mesh
			{
				name = string.Format("MultiSeatPlane.{0}x{1}x{2}.{3}-{4}", NbSeat, MillimeterPerSeat, Height, Mathf.RoundToInt(MinV * 100), Mathf.RoundToInt(MaxV * 100))
				, vertices = Vertices
				, normals = Normals
				, uv = UVs
				, triangles = new[] {0, 3, 1, 1, 3, 2}
			};

			// Tangents are computed after the UVs and normals are assigned, since they are derived
			// from both.
			m_Mesh.RecalculateTangents();
		}

		public bool Match( int NbSeat , int MillimeterPerSeat , int Height, float MinV , float MaxV )
		{
			// Seat count and width must match exactly; height may differ by under 5 mm and each V
			// bound by under 0.05.
			return NbSeat == m_NbSeat
			       && MillimeterPerSeat == m_MillimeterPerSeat
			       && Mathf.Abs( Height - m_Height ) < 5
			       && Mathf.Abs( MinV - m_MinV ) < 0.05f
			       && Mathf.Abs( MaxV - m_MaxV ) < 0.05f;
		}

	}

	class CChainedGameObject : CChainElement
	{
		public GameObject m_Go;
		public int m_Index;
		public CChainedGameObject( GameObject Go , int Index )
		{
			m_Go = Go;
			m_Index = Index;
		}
	}

	public static int CountSeatInPlane( Transform Obj , Mesh MyMesh , int NbChairPerRow = 1 )
	{
		float Dummy1;
		float Dummy2;
		// Discards the V range and reads the mesh's own submeshes.
		return CountSeatInPlane( Obj , MyMesh , out Dummy1 , out Dummy2 , NbChairPerRow , null );
	}

	public static int CountSeatInPlane( Transform Obj , Mesh MyMesh , out float MinV , out float MaxV , int NbChairPerRow = 1 , int[] CustomIndices = null )
	{
		Vector2[] UVs = MyMesh.uv;
		Vector3[] Positions = MyMesh.vertices;
		int NbFaces = 0;
		// The world-space centre of the mesh bounds splits each triangle into upper and lower
		// vertices.
		Vector3 Center = Obj.TransformPoint( MyMesh.bounds.center );
		bool FirstTime = true;
		MinV = MaxV = 0;

		// Custom indices replace all submeshes and are read as one triangle list.
		int NumSubMesh = CustomIndices != null ? 1 : MyMesh.subMeshCount;

		for( int SubMeshIndex = 0 ; SubMeshIndex < NumSubMesh ; SubMeshIndex++)
		{
			int[] FaceIndex = CustomIndices ?? MyMesh.GetIndices(SubMeshIndex);

			for( int i = 0 ; i < FaceIndex.Length ; i+=3 )
			{
				int NbUnderHalf = 0;
				float UStart = 0;
				float UEnd = 0;
				for( int j = 0 ; j < 3 ; j++ )
				{
					int Index = FaceIndex[ i + j ];
					if( Obj.TransformPoint( Positions[ Index ] ).y < Center.y )
					{
						switch( NbUnderHalf )
						{
							// The first two vertices below the centre give the U values at the two
							// ends of the lower edge.
							case 0: UStart = UVs[Index].x; break;
							case 1: UEnd = UVs[Index].x; break;
							default: Debug.LogWarning("All points are under the center of the seat mesh ?!? (is it a quad topo and thus the indices aren't correct ?)");break;
						}
						++NbUnderHalf;
					}

					float CurV = UVs[Index].y;

					if( FirstTime)
					{
						FirstTime = false;
						MinV = MaxV = CurV;
					}
					else if( MinV < CurV )
					{
						MinV = CurV;
					}
					else if( MaxV > CurV )
					{
						MaxV = CurV;
					}
														
				}

				if( NbUnderHalf == 2 )
				{
					// Example: lower-edge U values of 0 and 3 with NbChairPerRow 2 add 6 seats; a
					// triangle with fewer than two vertices below the centre adds nothing.
					NbFaces += Mathf.RoundToInt( Mathf.Abs( UStart - UEnd ) * NbChairPerRow );
				}
			}
		}

		return NbFaces;
	}
}
