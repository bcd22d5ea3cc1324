/*
 * Stand-in for the Windows shell's application desktop toolbar manager (shell32's SHAppBarMessage)
 * and for the user32 window functions that MeldaRel.AppBars.Win32 imports, for Mono on X11, which
 * has neither. App.config maps user32.dll and shell32.dll here on Linux.
 *
 * The registered bars and the screen space they reserve are kept here: a bar asking for a place
 * on an edge is moved off the bars that already hold that edge. Window handles are Mono's X11
 * client windows; their parent is the whole window, which is what is moved and painted.
 */
#include <stdint.h>
#include <X11/Xlib.h>

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { uint32_t cbSize; void *hWnd; uint32_t uCallbackMessage; uint32_t uEdge; RECT rc; intptr_t lParam; } APPBARDATA;

enum { ABM_NEW = 0, ABM_REMOVE = 1, ABM_QUERYPOS = 2, ABM_SETPOS = 3, ABM_WINDOWPOSCHANGED = 9 };
enum { ABE_LEFT = 0, ABE_TOP, ABE_RIGHT, ABE_BOTTOM };
enum { SWP_NOSIZE = 1, SWP_NOMOVE = 2 };

#define MAX_BARS 32
static struct { void *hWnd; uint32_t edge; RECT rc; int placed; } bars[MAX_BARS];
static int nbars;
static Display *display;

extern int GdipCreateFromXDrawable_linux(Drawable drawable, Display *display, void **graphics);
extern int GdipDeleteGraphics(void *graphics);

static int find(void *hWnd)
{
	for (int i = 0; i < nbars; ++i)
		if (bars[i].hWnd == hWnd) return i;
	return -1;
}

/* Moves the proposed rectangle inward past every other bar placed on the same edge that it overlaps. */
static void query_pos(APPBARDATA *abd)
{
	RECT *r = &abd->rc;
	for (int i = 0; i < nbars; ++i) {
		RECT o = bars[i].rc;
		if (bars[i].hWnd == abd->hWnd || !bars[i].placed || bars[i].edge != abd->uEdge) continue;
		if (o.left >= r->right || r->left >= o.right || o.top >= r->bottom || r->top >= o.bottom) continue;
		switch (abd->uEdge) {
		case ABE_LEFT: r->left = o.right; break;
		case ABE_TOP: r->top = o.bottom; break;
		case ABE_RIGHT: r->right = o.left; break;
		default: r->bottom = o.top; break;
		}
	}
}

uintptr_t SHAppBarMessage(uint32_t message, APPBARDATA *abd)
{
	int i = find(abd->hWnd);
	switch (message) {
	case ABM_NEW:
		if (i >= 0 || nbars == MAX_BARS) return 0;
		bars[nbars].hWnd = abd->hWnd;
		bars[nbars++].placed = 0;
		return 1;
	case ABM_REMOVE:
		if (i < 0) return 0;
		bars[i] = bars[--nbars];
		return 1;
	case ABM_QUERYPOS:
	case ABM_SETPOS:
		if (i < 0) return 0;
		query_pos(abd);
		if (ABM_SETPOS == message) {
			bars[i].edge = abd->uEdge;
			bars[i].rc = abd->rc;
			bars[i].placed = 1;
		}
		return 1;
	case ABM_WINDOWPOSCHANGED:
		return i >= 0;
	}
	return 0;
}

static Window whole_window(void *hWnd)
{
	Window root, parent, *children;
	unsigned int n;
	if (!display) display = XOpenDisplay(NULL);
	if (!XQueryTree(display, (Window) hWnd, &root, &parent, &children, &n)) return (Window) hWnd;
	if (children) XFree(children);
	return parent;
}

int SetWindowPos(void *hWnd, void *insertAfter, int x, int y, int cx, int cy, uint32_t flags)
{
	Window w = whole_window(hWnd);
	if (!(flags & SWP_NOSIZE) && !(flags & SWP_NOMOVE)) XMoveResizeWindow(display, w, x, y, cx, cy);
	else if (!(flags & SWP_NOMOVE)) XMoveWindow(display, w, x, y);
	else if (!(flags & SWP_NOSIZE)) XResizeWindow(display, w, cx, cy);
	XFlush(display);
	return 1;
}

/* The "DC" is a libgdiplus graphics on the whole window, which Graphics.FromHdc accepts. */
void *GetWindowDC(void *hWnd)
{
	void *graphics = 0;
	Window w = whole_window(hWnd);
	GdipCreateFromXDrawable_linux(w, display, &graphics);
	return graphics;
}

int ReleaseDC(void *hWnd, void *hdc)
{
	if (hdc) GdipDeleteGraphics(hdc);
	XFlush(display);
	return 1;
}
