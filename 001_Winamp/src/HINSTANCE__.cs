using System.Runtime.InteropServices;

/// <summary>
/// A module handle (HINSTANCE), as windef.h declares it
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
struct HINSTANCE__
{
	public int unused;
}
