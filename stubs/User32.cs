// Stand-in for Windows' message dispatch, the managed half of stubs/win32.c: Register hands Send to
// libuser32.so, so that the plug-in's SendMessage reaches the window's procedures through Mono's
// internal XplatUI.SendMessage.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

static class User32
{
	delegate int Callback(IntPtr hWnd, int msg, int wParam, uint lParam);

	// kept alive for as long as the library may call it
	static readonly Callback callback = Send;
	static readonly Type msgType = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
	static readonly MethodInfo sendMessage = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("SendMessage", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) }, null);

	[DllImport("user32.dll")]
	static extern void SetCallback(Callback callback);

	public static void Register()
	{
		SetCallback(callback);
	}

	public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
	{
		return (IntPtr)sendMessage.Invoke(null, new object[] { hWnd, Enum.ToObject(msgType, msg), wParam, lParam });
	}

	static int Send(IntPtr hWnd, int msg, int wParam, uint lParam)
	{
		return SendMessage(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam).ToInt32();
	}
}
