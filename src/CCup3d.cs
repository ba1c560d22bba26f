/*
 * Sways the object around its starting local rotation, each axis following its own sine of time
 * since the component was enabled.
 */
using UnityEngine;

public class CCup3d : MonoBehaviour {

	public Vector3 m_Offset;
	public Vector3 m_Speed = new Vector3(0.3f,1,0.5f);
	public Vector3 m_MaxRotation = new Vector3( 30 , 10 , 3);
	Quaternion m_BaseRotation;
	double m_StartTime;

	// Use this for initialization
	void Start () {
		m_BaseRotation = transform.localRotation;
	}

	void OnEnable( )
	{
		m_StartTime = CToo.m_SystemTime;
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 Rot;
		Rot = new Vector3( );
		float Delta = (float)(CToo.m_SystemTime - m_StartTime);
		for( int i = 0 ; i < 3 ; i++ )
		{
			// Amplitude is in degrees: y speed 1 and max 10 give 10 degrees about 1.57 seconds
			// after enabling.
			Rot[i] = Mathf.Sin((Delta * m_Speed[i]) + m_Offset[i]) * m_MaxRotation[i];
		}
		transform.localRotation = Quaternion.Euler( Rot ) * m_BaseRotation;
	}
}
