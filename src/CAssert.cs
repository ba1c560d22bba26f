using UnityEngine;

public static class CAssert
{
	/// <summary>
	/// Logs an error when Cond is false; the caller goes on.
	/// </summary>
	public static void Check(bool Cond, string Message = null)
	{
		if (!Cond)
			Debug.LogError(Message == null ? "Assertion failed" : "Assertion failed: " + Message);
	}
}
