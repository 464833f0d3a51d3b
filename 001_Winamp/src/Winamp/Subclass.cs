/*
 * Intercepts messages sent to the player's window once a handle is assigned, and passes all others
 * to the default procedure. A WM_COPYDATA play-file request carries an ANSI string, and if execUri
 * accepts it the message is swallowed. For WM_WA_IPC the player handles the message first. A
 * playlist-modified notice then sets a flag, and the next start-play notice clears it and calls
 * execPlaylist. quit releases the handle, giving the window its own procedure back.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static RadioRipper.ShellExecuteHook;

namespace Winamp
{
	/// <summary>
	/// https://msdn.microsoft.com/en-us/library/system.windows.forms.nativewindow(v=vs.110).aspx
	/// </summary>
	partial class Subclass : NativeWindow
	{
		// player window messages
		const int  WM_COPYDATA                  = 74;
		const int  WM_WA_IPC                    = 1024;
		const uint IPC_PLAYFILE                 = 100;
		const int  IPC_GETLISTLENGTH            = 124;
		const int  IPC_GETPLAYLISTFILE          = 211;
		const int  IPC_GETPLAYLISTTITLE         = 212;
		const int  IPC_STARTPLAY                = 102;
		const int  IPC_PESETMODIFIED            = 3002;

		// Other variables
		uint  playlistModified = 0;

		public Subclass()
		{
			playlistModified = 0;
		}

		protected int GetListLength()
		{
			return Module.SendMessage(Handle, WM_WA_IPC, 0, IPC_GETLISTLENGTH);
		}

		protected string GetPlaylistFile(int index)
		{
			// SendMessage returns the string's address as an int, which is read as a
			// null-terminated ANSI string.
			int address = Module.SendMessage(Handle, WM_WA_IPC, index, IPC_GETPLAYLISTFILE);
			return Marshal.PtrToStringAnsi(new IntPtr(address));
		}

		protected string GetPlaylistTitle(int index)
		{
			int address = Module.SendMessage(Handle, WM_WA_IPC, index, IPC_GETPLAYLISTTITLE);
			return Marshal.PtrToStringAnsi(new IntPtr(address));
		}

		[return: MarshalAs(UnmanagedType.U1)]
		bool OnPlayFile(string value)
		{
			return execUri(value);
		}

		void OnStartPlay()
		{
			// Several modifications before one start-play still lead to a single execPlaylist
			// call.
			if (0 != playlistModified)
			{
				playlistModified = 0;
				execPlaylist();
			}
		}

		void OnPlaylistModified()
		{
			playlistModified = 1;
		}

		void HandleWM_COPYDATA(ref Message m)
		{
			Debug.Assert(WM_COPYDATA == m.Msg);
			COPYDATASTRUCT cds = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));

			if (cds.dwData == IPC_PLAYFILE && cds.cbData > 0)
			{
				if (IntPtr.Zero != cds.lpData)
				{
					// Reads cbData - 1 bytes, leaving out the last counted byte; with cbData 6,
					// five characters are read.
					string msg = Marshal.PtrToStringAnsi(cds.lpData, cds.cbData - 1);
					if (OnPlayFile(msg))
					{
						/*if well-done skip*/
						return;
					}
				}
			}
			base.WndProc(ref m);
		}

		void HandleWM_WA_IPC(ref Message m)
		{
			Debug.Assert(WM_WA_IPC == m.Msg);
			// Default handling runs before the switch, so the player has processed the notice
			// before the flag changes.
			base.WndProc(ref m);

			switch ((int)m.LParam)
			{
				case IPC_STARTPLAY:
					OnStartPlay();
					break;
				case IPC_PESETMODIFIED:
					OnPlaylistModified();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// https://msdn.microsoft.com/en-us/library/system.windows.forms.nativewindow.wndproc.aspx
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			int msg = m.Msg;
			if (WM_COPYDATA == msg)
			{
				HandleWM_COPYDATA(ref m);
			}
			else if (WM_WA_IPC == msg)
			{
				HandleWM_WA_IPC(ref m);
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		public void quit()
		{
			ReleaseHandle();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected bool execUri(string value)
		{
			if (DisableAutodetect)
			{
				return false;
			}
			uint flag = parseUri(value);
			// Only the bit with value 2 in parseUri's result lets the value run; flag 3 proceeds,
			// and flag 1 returns false.
			if (0 == (2u & flag))
			{
				return false;
			}
			return Process_Start(value);
		}
	}
}
