using System;
using System.Collections;
using Microsoft.Win32;

internal class CommandLine
{
    // return the arguments that follow the program name of a command line
    public static string GetCommandLine( string str ) {
	int	i;

	// skip leading white space
	for( i = 0; i < str.Length && char.IsWhiteSpace( str, i ); i++ )
	    ;
	if( i >= str.Length )
	    return null;

	// skip the program name
	if( '"' == str[i] ) {
	    for( i++; i < str.Length && '"' != str[i]; i++ )
		;
	    // Step past the closing quote. With no closing quote, i is already past the end, so the
	    // check below returns null.
	    i++;
	    if( i >= str.Length )
		return null;
	} else {
	    for( ; i < str.Length && !char.IsWhiteSpace( str, i ); i++ )
		;
	    if( i >= str.Length )
		return null;
	}

	// skip white space before the arguments
	for( ; i < str.Length && char.IsWhiteSpace( str, i ); i++ )
	    ;
	if( i >= str.Length )
	    return null;

	// Trailing white space is kept. For "  app.exe  -x " the result is "-x ".
	return str.Substring( i );
    }

    // parse the command line of the current process
    public static string[] Parse() {
	return Parse( Environment.CommandLine );
    }

    // parse the command registered for a class and verb
    public static string[] Parse( string progId, string verb ) {
	RegistryKey	key = null;
	object	o;

	// no verb given, use the default verb of the class
	if( null == verb ) {
	    try {
		key = Registry.ClassesRoot.OpenSubKey( string.Format( @"{0}\shell", progId ) );
		if( null == key )
		    return null;

		o = key.GetValue( null );
	    } finally {
		if( null != key ) {
		    key.Close();
		    key = null;
		}
	    }

	    // If the class has no default verb, or it is not a string, this falls back to "open".
	    if( null == o || typeof( string ) != o.GetType() )
		verb = "open";
	    else
		verb = (string) o;
	}

	try {
	    key = Registry.ClassesRoot.OpenSubKey( string.Format( @"{0}\shell\{1}\command", progId, verb ) );
	    if( null == key )
		return null;

	    o = key.GetValue( null );
	} finally {
	    if( null != key ) {
		key.Close();
		key = null;
	    }
	}

	if( null == o || typeof( string ) != o.GetType() )
	    return null;

	string	cmd;

	cmd = ((string) o).Trim();
	// Expansion runs after trimming, so a registered "%ProgramFiles%\x.exe" becomes a real path
	// before it is split.
	cmd = Environment.ExpandEnvironmentVariables( cmd );

	return Parse( cmd );
    }

    // split a command line into its arguments
    public static string[] Parse( string str ) {
	ArrayList	list = new ArrayList();
	int	i;
	int	j;

	i = 0;
	while( i < str.Length ) {
	    // skip white space
	    while( i < str.Length && char.IsWhiteSpace( str, i ) )
		i++;

	    if( i < str.Length && '"' == str[i] ) {
		// quoted argument
		i++;
		for( j = i; j < str.Length && '"' != str[j]; j++ )
		    ;
		// An empty pair of quotes adds no argument.
		if( i < j )
		    list.Add( str.Substring( i, j - i ) );
		j++;
	    } else {
		for( j = i; j < str.Length && !char.IsWhiteSpace( str, j ); j++ )
		    ;
		if( i < j )
		    list.Add( str.Substring( i, j - i ) );
	    }

	    i = j;
	    // Text stuck to a closing quote stops the parse. "a"b yields only a.
	    if( i < str.Length && !char.IsWhiteSpace( str, i ) )
		break;

	    i++;
	}

	// This returns null, not an empty array, when there are no arguments.
	if( 0 >= list.Count )
	    return null;

	string[]	argv;

	argv = (string[]) list.ToArray( typeof( string ) );
	list.Clear();

	return argv;
    }
}
