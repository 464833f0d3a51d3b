/*
 * Lays out the Win32 COPYDATASTRUCT so a WM_COPYDATA lParam can be marshaled into fields; cbData
 * gives lpData's byte count.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.VisualC;


/// <summary>
/// https://msdn.microsoft.com/en-us/library/windows/desktop/ms649010(v=vs.85).aspx
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
[MiscellaneousBits(1)]
struct COPYDATASTRUCT
{
	public uint   dwData;
	public int    cbData;
	public IntPtr lpData;
}
