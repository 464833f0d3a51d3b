/*
 * Intercepts shell file opens: for a name whose last dot is followed by m3u or pls, ignoring case,
 * it starts the program registered for the RadioRipper.1 class with that file instead. The COM
 * Execute reads the file name, the private Execute unquotes it and checks the extension and the
 * per-user DisableAutodetect setting, and Process_Start starts the program. Registering the COM
 * class adds its CLSID under the machine-wide ShellExecuteHooks key, and unregistering removes it.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace RadioRipper
{
    [ComVisible( true )]
    [Guid( "93F261FC-7DCE-4268-9EDB-4C94F8AFB899" )]
    public class ShellExecuteHook : IShellExecuteHook
    {
	const string	keyShellExecuteHook = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ShellExecuteHooks";

	/// <summary>
	/// S_OK tells the shell the hook handled the open; S_FALSE lets the shell open the file as
	/// usual.
	/// </summary>
	const	int	S_OK = 0;
	const	int	S_FALSE = 1;

	[DllImport( "kernel32.dll", EntryPoint = "CreateEvent", SetLastError = true )]
	extern private static IntPtr CreateEvent( IntPtr lpEventAttributes, uint bManualReset, uint bInitialState, string lpName );

	[DllImport( "kernel32.dll", EntryPoint = "CloseHandle", ExactSpelling = true )]
	extern private static IntPtr CloseHandle( IntPtr hObject );

	const int SEE_MASK_UNICODE = 0x00004000;

	/// <summary>
	/// True only when DisableAutodetect exists as a DWORD and is nonzero; a missing key or value,
	/// or another value type, leaves autodetection on.
	/// </summary>
	internal static bool DisableAutodetect {
	    get {
		RegistryKey	key = null;

		try {
		    key = Registry.CurrentUser.OpenSubKey( @"Software\RadioRipper" );

		    if( null != key ) {
			object	o;

			o = key.GetValue( "DisableAutodetect" );

			if( null != o && typeof( Int32 ) == o.GetType() ) {
			    int	val;

			    val = (Int32) o;

			    if( 0 != val )
				return true;
			}
		    }
		} finally {
		    if( null != key )
			key.Close();
		}

		return false;
	    }
	}

	internal static bool Process_Start( string filename ) {
	    string[]	argv;

	    // Uses the class's default verb, or open; the command needs at least two parts, and only
	    // the first, the program path, is used.
	    argv = CommandLine.Parse( "RadioRipper.1", null );
	    if( null == argv || 2 > argv.Length )
		return false;

	    ProcessStartInfo	si;
	    si = new ProcessStartInfo( argv[0] );

	    si.UseShellExecute = false;

	    // With a null name the program starts without arguments.
	    if( null != filename )
		si.Arguments = string.Format( "/MINIMIZE \"{0}\"", filename );

	    try {
		Process.Start( si );
	    } catch( System.ComponentModel.Win32Exception ) {
		return false;
	    }

	    return true;
	}

	private bool Execute( string filename ) {
	    if( null == filename || 0 >= filename.Length )
		return false;

	    // if the filename is quoted, unquote it
	    if( '"' == filename[0] ) {
		string[]	argv;

		// Keeps the first token, so "C:\a b.pls" x becomes C:\a b.pls.
		argv = CommandLine.Parse( filename );
		if( null == argv )
		    return false;

		filename = argv[0];
	    }

	    // find the last .
	    int	i;

	    i = filename.LastIndexOf( '.' );
	    if( -1 == i )
		return false;

	    // For a.m3u, i becomes 2, and 2 + 3 = 5 fits the length of 5, so three characters can be
	    // compared.
	    i++;
	    if( i + 3 > filename.Length )
		return false;

	    // do we accept the file?
	    if( 0 != String.Compare( filename, i, "m3u", 0, 3, true ) &&
		0 != String.Compare( filename, i, "pls", 0, 3, true ) )
		return false;

	    // autodetect is disabled?
	    if( DisableAutodetect )
		return false;

	    // launch ourselves
	    if( !Process_Start( filename ) )
		return false;

	    return true;
	}

	/// <summary>
	/// A null lpFile or any exception yields S_FALSE, so the shell then opens the file itself.
	/// </summary>
	public int Execute( [In()] ref SHELLEXECUTEINFO pei ) {
	    string	filename;

	    try {
		filename = null;
		if( IntPtr.Zero != pei.lpFile )
		    filename = Marshal.PtrToStringUni( pei.lpFile );

		if( !Execute( filename ) )
		    return S_FALSE;
	    } catch( Exception ) {
		return S_FALSE;
	    }

	    return S_OK;
	}

	[ComRegisterFunction()]
	private static void RegisterServer( Type t ) {
	    if( typeof( ShellExecuteHook ) == t ) {
		RegistryKey	key = null;

		try {
		    // The value name is the CLSID in brace form; errors are caught here and not passed on.
		    key = Registry.LocalMachine.OpenSubKey( keyShellExecuteHook, true );
		    key.SetValue( typeof( ShellExecuteHook ).GUID.ToString( "B" ), "RadioRipper.ShellExecuteHook" );
		} catch( Exception ) {
		} finally {
		    if( null != key )
			key.Close();
		}
	    }
	}

	[ComUnregisterFunction()]
	private static void UnregisterServer( Type t ) {
	    if( typeof( ShellExecuteHook ) == t ) {
		RegistryKey	key = null;

		try {
		    key = Registry.LocalMachine.OpenSubKey( keyShellExecuteHook, true );
		    key.DeleteValue( typeof( ShellExecuteHook ).GUID.ToString( "B" ) );
		} catch( Exception ) {
		} finally {
		    if( null != key )
			key.Close();
		}
	    }
	}
    }
}
