// Stand-in for regasm and for Explorer, which do not run here. "/register" and "/unregister" call
// the hook's [ComRegisterFunction] or [ComUnregisterFunction] method, as regasm does. Any other
// argument is a file that is opened as ShellExecute does with its hooks.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using RadioRipper;

public class Explorer
{
    public const string	keyShellExecuteHook = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ShellExecuteHooks";

    // call the registration methods marked with attribute, with their type, as regasm does
    public static void Regasm( Type attribute ) {
	foreach( Type t in typeof( ShellExecuteHook ).Assembly.GetTypes() )
	    foreach( MethodInfo mi in t.GetMethods( BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic ) )
		if( mi.IsDefined( attribute, false ) )
		    mi.Invoke( null, new object[] { t } );
    }

    // what ShellExecute does with its hooks: S_OK (0) when one handled the file, else S_FALSE (1)
    public static int ShellExecute( string file ) {
	RegistryKey	key = Registry.LocalMachine.OpenSubKey( keyShellExecuteHook );

	if( null == key )
	    return 1;

	try {
	    foreach( string name in key.GetValueNames() )
		foreach( Type t in typeof( ShellExecuteHook ).Assembly.GetTypes() ) {
		    if( 0 != String.Compare( name, t.GUID.ToString( "B" ), true ) )
			continue;

		    SHELLEXECUTEINFO	sei = new SHELLEXECUTEINFO();
		    int	hr;

		    sei.cbSize = Marshal.SizeOf( sei );
		    sei.lpFile = Marshal.StringToHGlobalUni( file );
		    hr = ((IShellExecuteHook) Activator.CreateInstance( t )).Execute( ref sei );
		    Marshal.FreeHGlobal( sei.lpFile );

		    if( 0 == hr )
			return 0;
		}
	} finally {
	    key.Close();
	}

	return 1;
    }

    static void Main( string[] args ) {
	foreach( string arg in args ) {
	    if( "/register" == arg || "/unregister" == arg ) {
		// Windows has this key already
		Registry.LocalMachine.CreateSubKey( keyShellExecuteHook ).Close();
		Regasm( "/register" == arg ? typeof( ComRegisterFunctionAttribute ) : typeof( ComUnregisterFunctionAttribute ) );
		Console.WriteLine( "{0}: done", arg );
	    } else if( 0 == ShellExecute( arg ) )
		Console.WriteLine( "{0}: handled by a hook", arg );
	    else
		Console.WriteLine( "{0}: opened by the shell as usual", arg );
	}
    }
}
