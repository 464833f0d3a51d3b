using System;
using System.Collections;
using System.Diagnostics;

/// <summary>
/// Splits a command line into its parts
/// </summary>
class CommandLine
{
	/// <summary>
	/// Parse command-line string
	/// </summary>
	/// <param name="str">target to be cracked into an array</param>
	/// <returns>parts[]; NULL if fails</returns>
	public static string[] Parse(string str)
	{
		Debug.Assert(null != str);
		ArrayList list = new ArrayList();
		int i;
		int j;

		i = 0;
		if (0 < str.Length)
		{
			do
			{
				// skip whitespace 
				if (i < str.Length)
				{
					// Breaks at the end because IsWhiteSpace throws when the index equals Length.
					while (Char.IsWhiteSpace(str, i))
					{
						i++;
						if (i >= str.Length)
						{
							break;
						}
					}
				}

				// scan quoted string
				if (i < str.Length && '"' == str[i])
				{
					i++;
					j = i;
					if (i < str.Length)
					{
						// Runs to the closing quote, or to the end if the quote is never closed.
						while ('"' != str[j])
						{
							j++;
							if (j >= str.Length)
							{
								break;
							}
						}
						// Empty quotes ("") add no part.
						if (i < j)
						{
							list.Add(str.Substring(i, j - i));
						}
					}
					j++;
				}
					// scan whitespace separated token
				else
				{
					j = i;
					if (i < str.Length)
					{
						while (!Char.IsWhiteSpace(str, j))
						{
							j++;
							if (j >= str.Length)
							{
								break;
							}
						}
						if (i < j)
						{
							list.Add(str.Substring(i, j - i));
						}
					}
				}

				// A token followed directly by non-whitespace ends parsing. For example, "a"b
				// yields only a.
				if (j < str.Length && !Char.IsWhiteSpace(str, j))
				{
					break;
				}
				i = j + 1;
			} while (i < str.Length);
		}

		// Returns null rather than an empty array for an empty or all-whitespace string.
		if (0 >= list.Count)
		{
			return null;
		}
		string[] parts = list.ToArray(typeof (string)) as string[];
		list.Clear();
		return parts;
	}

	/// <summary>
	/// Overload for System.Environment.CommandLine
	/// </summary>
	public static string[] Parse()
	{
		return Parse(System.Environment.CommandLine);
	}
}
