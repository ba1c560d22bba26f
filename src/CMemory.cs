/*
 * Reports managed heap size in megabytes, forcing a collection first.
 */
using System;


class CMemory
{
	public CMemory ()
	{}

	public static float GetUsedMemory ()
	{
		return (float)GC.GetTotalMemory(true) / (1024 * 1024);
	}
}
