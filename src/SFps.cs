using UnityEngine;

/// <summary>
/// Frames per second, measured over a period of unscaled time: Update is called once a frame and
/// returns true when a period has passed, then Get gives the rate over that period.
/// </summary>
public struct SFps
{
	float m_Period;
	float m_Start;
	int m_NbFrame;
	float m_Fps;

	public SFps(float Period)
	{
		m_Period = Period;
		m_Start = Time.unscaledTime;
		m_NbFrame = 0;
		m_Fps = 0;
	}

	public bool Update()
	{
		++m_NbFrame;
		float Elapsed = Time.unscaledTime - m_Start;
		if (Elapsed < m_Period)
			return false;

		m_Fps = m_NbFrame / Elapsed;
		m_NbFrame = 0;
		m_Start += Elapsed;
		return true;
	}

	public float Get()
	{
		return m_Fps;
	}
}
