using System.Runtime.InteropServices;

/// <summary>
/// Native 4-byte slot that holds a GC handle as an int, as a gcroot does
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
struct GCRoot
{
}
