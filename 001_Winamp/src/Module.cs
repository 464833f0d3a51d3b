using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

class Module
{
	const uint DLL_PROCESS_ATTACH = 1;
	const int  GPPHDR_VER         = 0x10;

	/// <summary>
	/// Holds the GC handle that keeps the Subclass reachable from init until quit.
	/// </summary>
	static GCRoot slot;

	static winampGeneralPurposePlugin plugin = new winampGeneralPurposePlugin
	{
		version = GPPHDR_VER,
		description = "RadioRipper",
		init = init,
		config = config,
		quit = quit,
	};

	[DllImport("user32.dll", EntryPoint = "SendMessage")]
	public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, uint lParam);
	
	[DllImport("Kernel32.dll")]
	public static extern void Sleep(uint milliseconds);
	
	[DllImport("Kernel32.dll")]
	public static extern unsafe int InterlockedExchange(int* target, int value);
	
	[DllImport("Kernel32.dll")]
	public static extern uint GetCurrentThreadId();
	
	[DllImport("Kernel32.dll")]
	public static extern unsafe int DisableThreadLibraryCalls(HINSTANCE__* module);
	
	public static winampGeneralPurposePlugin winampGetGeneralPurposePlugin()
	{
		return plugin;
	}

	/// <summary>
	/// Subclasses Winamp's window
	/// </summary>
	public static unsafe int init()
	{
		// Pins the static slot so its address can be written through.
		fixed (GCRoot* root = &slot)
		{
			SetTarget(AllocHandle(root), new Winamp.Subclass());
			// From here on, the player window's messages go through Subclass.WndProc.
			GetTarget(root).AssignHandle(plugin.hwndParent);
		}
		return 0;
	}

	public static void config(){}

	/// <summary>
	/// Gives Winamp's window back
	/// </summary>
	public static unsafe void quit()
	{
		fixed (GCRoot* root = &slot)
		{
			// Must run before FreeHandle, because GetTarget reads through the handle that
			// FreeHandle frees.
			GetTarget(root).quit();
			FreeHandle(root);
		}
	}

	/// <summary>
	/// Dispatch entry-/exit-/thread+process-attachment function
	/// </summary>
	public static unsafe int DllMain(HINSTANCE__ * hinstDLL, uint fdwReason, void* reserved)
	{
		if (DLL_PROCESS_ATTACH == fdwReason)
		{
			// Only on process attach: thread attach and detach calls are turned off. Every other
			// reason reports success.
			return DisableThreadLibraryCalls(hinstDLL);
		}
		return 1;
	}

	/// <summary>
	/// Allocates an empty GC handle and stores it in the given slot
	/// </summary>
	public static unsafe GCRoot* AllocHandle(GCRoot* root)
	{
		// Starts with a null target, filled by SetTarget. A normal handle keeps its target from
		// being collected.
		GCHandle handle = GCHandle.Alloc(null);
		*((int*)root) = ((IntPtr)handle).ToInt32();
		return root;
	}

	/// <summary>
	/// Frees the GC handle stored in the given slot and clears the slot
	/// </summary>
	public static unsafe void FreeHandle(GCRoot* root)
	{
		GCHandle handle = (GCHandle)new IntPtr(*((int*)root));
		// After Free, the slot is zeroed so it no longer names a handle.
		handle.Free();
		*((int*)root) = 0;
	}

	/// <summary>
	/// Sets the target of the GC handle stored in the given slot
	/// </summary>
	public static unsafe GCRoot* SetTarget(GCRoot* root, Winamp.Subclass target)
	{
		GCHandle handle = (GCHandle)new IntPtr(*((int*)root));
		handle.Target = target;
		return root;
	}

	/// <summary>
	/// Returns the target of the GC handle stored in the given slot
	/// </summary>
	public static unsafe Winamp.Subclass GetTarget(GCRoot* root)
	{
		GCHandle handle = (GCHandle)new IntPtr(*((int*)root));
		return (Winamp.Subclass)handle.Target;
	}
}
