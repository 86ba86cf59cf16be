/*
 * Stand-in for Windows' user32.dll under Mono on X11: the functions that WinAPI (src/WinAPI.cs)
 * imports. The build compiles it into libuser32.so beside the assemblies, where Mono looks for
 * "user32.dll". Under Mono a control's handle is its X client window, whose X parent is the same
 * control's outer window, whose X parent is the parent control's handle; the root window means none.
 * Mono shows and places its forms itself, so the window functions change nothing, but for one:
 * a form that leaves its owner's owned forms is put by Mono into a hidden window, and is shown
 * again only when SetWindowLong makes it a window of the desktop again.
 */
#include <stdint.h>
#include <X11/Xlib.h>

#define GWL_HWNDPARENT (-8)

static Display *display;

static Display *get_display(void)
{
	if (display == NULL)
		display = XOpenDisplay(NULL);
	return display;
}

/* The X parent of window, including the root window; 0 when there is none. */
static Window x_parent_or_root(Display *dpy, Window window)
{
	Window root, parent, *children;
	unsigned int count;

	if (window == 0 || !XQueryTree(dpy, window, &root, &parent, &children, &count))
		return 0;
	if (children != NULL)
		XFree(children);
	return parent;
}

static Window x_parent(Display *dpy, Window window)
{
	Window parent = x_parent_or_root(dpy, window);

	return parent == DefaultRootWindow(dpy) ? 0 : parent;
}

intptr_t GetParent(intptr_t hWnd)
{
	Display *dpy = get_display();

	if (dpy == NULL)
		return 0;
	return (intptr_t)x_parent(dpy, x_parent(dpy, (Window)hWnd));
}

intptr_t GetDesktopWindow(void)
{
	Display *dpy = get_display();

	return dpy == NULL ? 0 : (intptr_t)DefaultRootWindow(dpy);
}

intptr_t GetActiveWindow(void)
{
	return 0;
}

int SetWindowPos(intptr_t hWnd, intptr_t hWndInsertAfter, int x, int y, int cx, int cy, unsigned int flags)
{
	return 1;
}

int ShowWindow(intptr_t hWnd, int nCmdShow)
{
	return 1;
}

intptr_t SetWindowLong(intptr_t hWnd, int nIndex, intptr_t dwNewLong)
{
	Display *dpy = get_display();
	Window outer, root;
	XWindowAttributes attributes;

	if (dpy == NULL || nIndex != GWL_HWNDPARENT)
		return 1;
	root = DefaultRootWindow(dpy);
	outer = x_parent_or_root(dpy, (Window)hWnd);
	if ((Window)dwNewLong == root && outer != 0 && outer != root && x_parent_or_root(dpy, outer) != root
			&& XGetWindowAttributes(dpy, outer, &attributes)) {
		XReparentWindow(dpy, outer, root, attributes.x, attributes.y);
		XSync(dpy, False);
	}
	return 1;
}

intptr_t SetWindowLongPtr(intptr_t hWnd, int nIndex, intptr_t dwNewLong)
{
	return 1;
}
