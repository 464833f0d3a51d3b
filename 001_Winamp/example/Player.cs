// Stand-in for Winamp, which does not run here: its main window and playlist, the loading of a
// general-purpose plug-in, and the files and URLs that a second winamp.exe hands on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public class Player : Form
{
	const int  WM_COPYDATA          = 74;
	const int  WM_WA_IPC            = 1024;
	const uint IPC_PLAYFILE         = 100;
	const int  IPC_STARTPLAY        = 102;
	const int  IPC_GETLISTLENGTH    = 124;
	const int  IPC_GETPLAYLISTFILE  = 211;
	const int  IPC_GETPLAYLISTTITLE = 212;
	const int  IPC_PESETMODIFIED    = 3002;

	[DllImport("libc")]
	static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

	// the strings handed to the plug-in lie below 2 GB, as in 32-bit Winamp: it reads them through an int
	static readonly IntPtr strings = mmap(new IntPtr(0x10000000), new UIntPtr(65536), 3, 0x22, -1, IntPtr.Zero);

	public readonly List<string> files = new List<string>();
	public readonly List<string> titles = new List<string>();
	winampGeneralPurposePlugin plugin;

	/// <summary>
	/// Loads the plug-in as Windows and Winamp do
	/// </summary>
	public unsafe void LoadPlugin()
	{
		HINSTANCE__* instance = (HINSTANCE__*)Marshal.GetHINSTANCE(typeof(Module).Module);

		User32.Register();
		Module.DllMain(instance, 1, null);
		plugin = Module.winampGetGeneralPurposePlugin();
		Console.WriteLine("Plug-in: {0}", plugin.description);
		plugin.hwndParent = Handle;
		plugin.hDllInstance = instance;
		plugin.init();
		new Playlist(this).AssignHandle(Handle);
	}

	public void Quit()
	{
		if (null != plugin)
		{
			plugin.quit();
			plugin = null;
		}
	}

	/// <summary>
	/// What a second winamp.exe does with a file or URL on its command line
	/// </summary>
	public void Play(string value)
	{
		COPYDATASTRUCT cds = new COPYDATASTRUCT();
		cds.dwData = IPC_PLAYFILE;
		cds.cbData = System.Text.Encoding.Default.GetByteCount(value) + 1;
		cds.lpData = Marshal.StringToHGlobalAnsi(value);
		IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
		Marshal.StructureToPtr(cds, lParam, false);
		User32.SendMessage(Handle, WM_COPYDATA, IntPtr.Zero, lParam);
		Marshal.FreeHGlobal(lParam);
		Marshal.FreeHGlobal(cds.lpData);
	}

	public void StartPlay()
	{
		User32.SendMessage(Handle, WM_WA_IPC, IntPtr.Zero, (IntPtr)IPC_STARTPLAY);
	}

	IntPtr Answer(string value)
	{
		byte[] ansi = System.Text.Encoding.Default.GetBytes(value + "\0");
		Marshal.Copy(ansi, 0, strings, ansi.Length);
		return strings;
	}

	/// <summary>
	/// Mono calls this procedure before the plug-in's. It marks WM_COPYDATA kept while the plug-in is
	/// loaded; the plug-in's base.WndProc passes it on and clears the mark.
	/// </summary>
	protected override void WndProc(ref Message m)
	{
		base.WndProc(ref m);
		if (WM_COPYDATA == m.Msg && null != plugin)
		{
			m.Result = (IntPtr)1;
		}
		else if (WM_WA_IPC == m.Msg && IPC_GETLISTLENGTH == (int)m.LParam)
		{
			m.Result = (IntPtr)files.Count;
		}
		else if (WM_WA_IPC == m.Msg && IPC_GETPLAYLISTFILE == (int)m.LParam)
		{
			m.Result = Answer(files[(int)m.WParam]);
		}
		else if (WM_WA_IPC == m.Msg && IPC_GETPLAYLISTTITLE == (int)m.LParam)
		{
			m.Result = Answer(titles[(int)m.WParam]);
		}
	}

	/// <summary>
	/// Winamp's own handling of the files that the plug-in passed on; Mono calls it after the plug-in's
	/// </summary>
	class Playlist : NativeWindow
	{
		readonly Player player;

		public Playlist(Player player)
		{
			this.player = player;
		}

		protected override void WndProc(ref Message m)
		{
			if (WM_COPYDATA == m.Msg && IntPtr.Zero == m.Result)
			{
				string value = Marshal.PtrToStringAnsi(((COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT))).lpData);
				player.files.Add(value);
				player.titles.Add(Path.GetFileNameWithoutExtension(value));
				User32.SendMessage(m.HWnd, WM_WA_IPC, IntPtr.Zero, (IntPtr)IPC_PESETMODIFIED);
			}
		}
	}

	static void Main(string[] args)
	{
		Player player = new Player();

		player.LoadPlugin();
		foreach (string arg in args)
		{
			player.Play(arg);
		}
		player.StartPlay();
		Console.WriteLine("Playlist:");
		for (int i = 0; i < player.files.Count; i++)
		{
			Console.WriteLine("{0}. {1} ({2})", i + 1, player.titles[i], player.files[i]);
		}
		player.Quit();
	}
}
