/* Stand-in for the Windows DLLs user32.dll and Kernel32.dll, which the Winamp plug-in imports; the
 * build makes libuser32.so and libKernel32.so of it. SendMessage hands the message to the callback
 * that the host registered with SetCallback (stubs/User32.cs). */
typedef int (*callback)(void *hWnd, int msg, int wParam, unsigned int lParam);

static callback target;

void SetCallback(callback c)
{
	target = c;
}

int SendMessage(void *hWnd, int msg, int wParam, unsigned int lParam)
{
	return target(hWnd, msg, wParam, lParam);
}

int DisableThreadLibraryCalls(void *module)
{
	return 1;
}
