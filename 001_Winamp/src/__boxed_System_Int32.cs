/*
 * Wraps one int in a class so it is shared by reference.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualC;


class __boxed_System_Int32
{
	public int Value;
}
