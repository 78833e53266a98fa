/*
 * Stand-in for user32's GetAsyncKeyState (the Windows keyboard state), which Engine2D's KeyState
 * calls: it answers from the X server's keyboard (XQueryKeymap). Virtual-key codes of letters,
 * digits, arrows, space, Enter and Escape are known; any other key reads as up.
 * Built as libuser32.so by user32.targets and placed beside the assemblies.
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>

static Display *display;

static KeySym keysym_of(int vKey)
{
	if (vKey >= 'A' && vKey <= 'Z')
		return XK_a + (vKey - 'A');
	if (vKey >= '0' && vKey <= '9')
		return XK_0 + (vKey - '0');
	switch (vKey) {
	case 0x0D: return XK_Return;
	case 0x1B: return XK_Escape;
	case 0x20: return XK_space;
	case 0x25: return XK_Left;
	case 0x26: return XK_Up;
	case 0x27: return XK_Right;
	case 0x28: return XK_Down;
	}
	return NoSymbol;
}

/* The most significant bit is set while the key is down. */
short GetAsyncKeyState(int vKey)
{
	char keys[32];
	KeySym sym = keysym_of(vKey);
	KeyCode code;

	if (sym == NoSymbol)
		return 0;
	if (display == NULL && (display = XOpenDisplay(NULL)) == NULL)
		return 0;
	code = XKeysymToKeycode(display, sym);
	if (code == 0)
		return 0;
	XQueryKeymap(display, keys);
	return (keys[code / 8] >> (code % 8)) & 1 ? (short)0x8000 : 0;
}
