/*
 * Tests the RadioRipper shell hook, its registration and its command-line parsing against a
 * registry that Sandbox keeps in a temporary folder. Each test class's constructor calls
 * Sandbox.Reset first, which clears the RadioRipper.1 class and the user settings and points
 * RADIORIPPER_LOG at a fresh file. Sandbox.Started then reads that file for the argument lines the
 * stub was run with. Hooks are registered through Explorer.Regasm and driven through
 * Explorer.ShellExecute, which the tests expect to return 0 when the hook took the file and 1 when
 * it went to the shell.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// the registry and the RadioRipper.1 command are shared by all tests
[assembly: CollectionBehavior( DisableTestParallelization = true )]

// a registry of its own in a temporary folder, with stubs/RadioRipper registered as RadioRipper.1
static class Sandbox
{
    /// <summary>
    /// Set once per process, so every test in the run shares one registry folder.
    /// </summary>
    static readonly string	dir = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
    /// <summary>
    /// Four levels up from the test output folder; Reset puts this path in place of {0} in the
    /// registered command.
    /// </summary>
    public static readonly string	stub = Path.GetFullPath( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/RadioRipper" ) );
    static string	log;

    static Sandbox() {
	// HKCR and HKLM; HKCU follows HOME, which the test command points at a temporary folder
	Environment.SetEnvironmentVariable( "MONO_REGISTRY_PATH", dir );
    }

    // register command (null: none) as RadioRipper.1, with detection on and nothing started yet
    public static void Reset( string command ) {
	// The false argument skips the exception for a missing key, so Reset also works on a fresh
	// registry.
	Registry.ClassesRoot.DeleteSubKeyTree( "RadioRipper.1", false );
	Registry.CurrentUser.DeleteSubKeyTree( @"Software\RadioRipper", false );
	if( null != command )
	    Write( Registry.ClassesRoot, @"RadioRipper.1\shell\open\command", null, string.Format( command, stub ) );
	// A new log name on each Reset keeps Started from counting lines left by an earlier test or an
	// earlier Reset; until something writes the file, Started treats it as empty.
	log = Path.Combine( dir, Path.GetRandomFileName() );
	Environment.SetEnvironmentVariable( "RADIORIPPER_LOG", log );
    }

    // write a value and close its key, so that others see it
    public static void Write( RegistryKey root, string path, string name, object value ) {
	RegistryKey	key = root.CreateSubKey( path );

	// A null name sets the key's default value, which is how Reset stores the open command.
	key.SetValue( name, value );
	key.Close();
    }

    // the argument lines the stand-in was started with, waiting until count of them are there
    public static string[] Started( int count ) {
	// Polls every 100 ms and gives up at i = 100, about ten seconds. With a count of 0 it returns
	// at once, so an "empty" check sees only what is logged by then.
	for( int i = 0; ; i++ ) {
	    string[]	lines = File.Exists( log ) ? File.ReadAllLines( log ) : new string[ 0 ];

	    if( count <= lines.Length || 100 <= i )
		return lines;
	    Thread.Sleep( 100 );
	}
    }
}

public class RegistrationTests
{
    public RegistrationTests() {
	Sandbox.Reset( null );
	// No hook key at all: one test creates it, and the other checks that neither registration
	// method makes it.
	Registry.LocalMachine.DeleteSubKeyTree( Explorer.keyShellExecuteHook, false );
    }

    [Fact]
    public void RegisterAddsTheValueAndUnregisterRemovesIt() {
	Registry.LocalMachine.CreateSubKey( Explorer.keyShellExecuteHook ).Close();
	Explorer.Regasm( typeof( ComRegisterFunctionAttribute ) );
	// The value name is the hook type's GUID in "B" form, the form that Explorer.ShellExecute
	// compares without case.
	Assert.Equal( "RadioRipper.ShellExecuteHook", Registry.LocalMachine.OpenSubKey( Explorer.keyShellExecuteHook ).GetValue( "{93f261fc-7dce-4268-9edb-4c94f8afb899}" ) );

	Explorer.Regasm( typeof( ComUnregisterFunctionAttribute ) );
	Assert.Empty( Registry.LocalMachine.OpenSubKey( Explorer.keyShellExecuteHook ).GetValueNames() );
    }

    [Fact]
    public void WithoutTheKeyBothReturnQuietly() {
	Explorer.Regasm( typeof( ComRegisterFunctionAttribute ) );
	Explorer.Regasm( typeof( ComUnregisterFunctionAttribute ) );
	Assert.Null( Registry.LocalMachine.OpenSubKey( Explorer.keyShellExecuteHook ) );
    }
}

public class HookTests
{
    public HookTests() {
	Sandbox.Reset( "\"{0}\" \"%1\"" );
	Registry.LocalMachine.CreateSubKey( Explorer.keyShellExecuteHook ).Close();
	Explorer.Regasm( typeof( ComRegisterFunctionAttribute ) );
    }

    /// <summary>
    /// Expected: the stub gets /MINIMIZE and the name quoted once. Surrounding quotes are dropped,
    /// PLS in capitals counts, and so does m3u8.
    /// </summary>
    [Theory]
    [InlineData( "a.m3u", "a.m3u" )]
    [InlineData( "\"x y.PLS\"", "x y.PLS" )]
    [InlineData( "b.m3u8", "b.m3u8" )]
    public void PlaylistsStartRadioRipper( string file, string started ) {
	Assert.Equal( 0, Explorer.ShellExecute( file ) );
	Assert.Equal( new string[] { string.Format( "/MINIMIZE \"{0}\"", started ) }, Sandbox.Started( 1 ) );
    }

    /// <summary>
    /// Each case expects 1 and no start: a non-playlist file, a name with no dot, a command without
    /// %1, no command, and a default verb other than open.
    /// </summary>
    [Theory]
    [InlineData( "a.mp3", null, "\"{0}\" \"%1\"" )]
    [InlineData( "a", null, "\"{0}\" \"%1\"" )]
    [InlineData( "a.pls", null, "\"{0}\"" )]
    [InlineData( "a.pls", null, null )]
    [InlineData( "a.pls", "play", "\"{0}\" \"%1\"" )]
    public void OtherFilesAndCommandsGoToTheShell( string file, string verb, string command ) {
	Sandbox.Reset( command );
	if( null != verb )
	    Sandbox.Write( Registry.ClassesRoot, @"RadioRipper.1\shell", null, verb );

	Assert.Equal( 1, Explorer.ShellExecute( file ) );
	Assert.Empty( Sandbox.Started( 0 ) );
    }

    [Fact]
    public void OnlyANonzeroDwordDisablesAutodetect() {
	// An int value is stored as a DWORD; the same 1 stored as a string is expected not to disable
	// the hook.
	Sandbox.Write( Registry.CurrentUser, @"Software\RadioRipper", "DisableAutodetect", 1 );
	Assert.Equal( 1, Explorer.ShellExecute( "a.pls" ) );
	Assert.Empty( Sandbox.Started( 0 ) );

	Sandbox.Write( Registry.CurrentUser, @"Software\RadioRipper", "DisableAutodetect", "1" );
	Assert.Equal( 0, Explorer.ShellExecute( "a.pls" ) );
    }
}

public class CommandLineTests
{
    [Fact]
    public void ParseSplitsQuotedParts() {
	// Leading spaces are skipped and quotes keep a space inside one part. Text right after a
	// closing quote ends the parse, so "\"a\"b c" gives only a. An empty quoted part alone gives
	// null.
	Assert.Equal( new string[] { "a b", "c" }, CommandLine.Parse( "  \"a b\" c" ) );
	Assert.Equal( new string[] { "a" }, CommandLine.Parse( "\"a\"b c" ) );
	Assert.Null( CommandLine.Parse( " \"\" " ) );
    }

    [Fact]
    public void TheRegisteredCommandIsExpanded() {
	// The variable is set after Reset, so it is expanded when Parse reads the command, while %1
	// stays as written.
	Sandbox.Reset( "\"%RADIORIPPER_DIR%/RadioRipper\" \"%1\"" );
	Environment.SetEnvironmentVariable( "RADIORIPPER_DIR", "/opt/rr" );
	Assert.Equal( new string[] { "/opt/rr/RadioRipper", "%1" }, CommandLine.Parse( "RadioRipper.1", null ) );
    }
}
