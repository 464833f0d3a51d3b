using System;

/// <summary>
/// The record of a Winamp general-purpose plug-in (gen.h) that winampGetGeneralPurposePlugin returns;
/// Winamp sets hwndParent and hDllInstance before it calls init
/// </summary>
unsafe class winampGeneralPurposePlugin
{
	public int          version;
	public string       description;
	public Func<int>    init;
	public Action       config;
	public Action       quit;
	public IntPtr       hwndParent;
	public HINSTANCE__* hDllInstance;
}
