/*
 * Declares the shell's execute-hook COM interface and the SHELLEXECUTEINFO layout passed to it;
 * the hook reads only lpFile, as a Unicode string pointer.
 */
using System;
using System.Runtime.InteropServices;

[ComImport()]
[Guid( "000214FB-0000-0000-C000-000000000046" )]
[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
interface IShellExecuteHook
{
    /// <summary>
    /// The int is the raw HRESULT, not turned into exceptions.
    /// </summary>
    [PreserveSig()]
    int Execute( [In()] ref SHELLEXECUTEINFO pei );
}

public struct SHELLEXECUTEINFO
{
    public int			cbSize;
    public int			fMask;
    public IntPtr		hwnd;
    public IntPtr		lpVerb;
    public IntPtr		lpFile;
    public IntPtr		lpParameters;
    public IntPtr		lpDirectory;
    public int			nShow;
    public IntPtr		hInstApp;
    public IntPtr		lpIDList;
    public IntPtr		lpClass;
    public IntPtr		hkeyClass;
    public int			dwHotKey;
    public IntPtr		hIcon;
    public IntPtr		hProcess;
}
