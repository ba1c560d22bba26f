using System;
using System.Runtime.InteropServices;

/// <summary>
/// On Windows, a low-level keyboard hook that swallows the Windows keys while the game's window
/// has the focus. Elsewhere it does nothing.
/// </summary>
public class CKeyboardHook : IDisposable
{
	public enum Parameters
	{
		e_DisableWindowsKey
	}

	delegate IntPtr fHookProc(int Code, IntPtr WParam, IntPtr LParam);

	[DllImport("user32.dll")] static extern IntPtr SetWindowsHookEx(int IdHook, fHookProc Proc, IntPtr Module, uint ThreadId);
	[DllImport("user32.dll")] static extern bool UnhookWindowsHookEx(IntPtr Hook);
	[DllImport("user32.dll")] static extern IntPtr CallNextHookEx(IntPtr Hook, int Code, IntPtr WParam, IntPtr LParam);
	[DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();
	[DllImport("user32.dll")] static extern uint GetWindowThreadProcessId(IntPtr Window, out uint ProcessId);
	[DllImport("kernel32.dll")] static extern IntPtr GetModuleHandle(string Name);

	const int es_WhKeyboardLL = 13;
	const int es_VkLWin = 0x5B;
	const int es_VkRWin = 0x5C;

	Parameters m_Parameters;
	fHookProc m_Proc;	// Kept here so the delegate lives as long as the hook
	IntPtr m_Hook;

	public CKeyboardHook(Parameters Param)
	{
		m_Parameters = Param;
		if (!OperatingSystem.IsWindows())
			return;

		m_Proc = HookProc;
		m_Hook = SetWindowsHookEx(es_WhKeyboardLL, m_Proc, GetModuleHandle(null), 0);
	}

	IntPtr HookProc(int Code, IntPtr WParam, IntPtr LParam)
	{
		if (Code >= 0 && m_Parameters == Parameters.e_DisableWindowsKey)
		{
			// The hook data starts with the virtual key code.
			int Key = Marshal.ReadInt32(LParam);
			if ((Key == es_VkLWin || Key == es_VkRWin) && HasFocus())
				return (IntPtr) 1;
		}
		return CallNextHookEx(m_Hook, Code, WParam, LParam);
	}

	static bool HasFocus()
	{
		uint ProcessId;
		GetWindowThreadProcessId(GetForegroundWindow(), out ProcessId);
		return ProcessId == (uint) Environment.ProcessId;
	}

	public void Dispose()
	{
		if (m_Hook != IntPtr.Zero)
			UnhookWindowsHookEx(m_Hook);
		m_Hook = IntPtr.Zero;
		m_Proc = null;
	}
}
