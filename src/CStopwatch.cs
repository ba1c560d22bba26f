/*
 * Wrapper over System.Diagnostics.Stopwatch that restarts from zero by default.
 */
using System.Diagnostics;

public class CStopwatch
{
	// ===========================================================================
	private Stopwatch m_Sw;

	// ===========================================================================
	public CStopwatch ()
	{
		m_Sw = new Stopwatch ();
	}

	// ===========================================================================
	public void Start (bool Reset = true)
	{
		// Start(false) resumes and keeps adding to the time already measured.
		if (Reset)
			m_Sw.Reset ();
		m_Sw.Start ();
	}

	// ===========================================================================
	public bool StartIfNeeded ()
	{
		// Returns true only when the watch was stopped and has just been reset and started; a
		// running watch keeps its time.
		bool Ret = IsRunning ();
		if (!Ret)
		{
			Start (true);
			return true;
		}
		return false;
	}

	// ===========================================================================
	public void Reset ()
	{
		m_Sw.Reset ();
	}

	// ===========================================================================
	public void Stop ()
	{
		m_Sw.Stop ();
	}

	// ===========================================================================
	public double GetElapsedMs ()
	{
		// Can be read while running; Stop freezes the value until the next Start or Reset.
		return m_Sw.Elapsed.TotalMilliseconds;
	}

	// ===========================================================================
	public bool IsRunning ()
	{
		return m_Sw.IsRunning;
	}
}
