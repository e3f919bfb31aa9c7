/*
 * Plain stand-in for Windows' user32, gdi32, kernel32 and dwmapi under Mono, which has none of
 * them. It is not Windows: it holds exactly the functions that the controls library declares,
 * each giving the neutral answer of a window system that draws nothing itself. A 0 device
 * context or a failed call is what the callers already check for. Built by build.sh into
 * libuser32.so, libgdi32.so, libkernel32.so and libdwmapi.so beside the assemblies.
 */
#include <stdint.h>

typedef void *HANDLE;

/* user32 */
intptr_t SendMessageW(HANDLE hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
intptr_t SendMessage(HANDLE hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
int GetComboBoxInfo(HANDLE hwnd, void *info) { return 0; }
HANDLE BeginPaint(HANDLE hwnd, void *paint) { return 0; }
int EndPaint(HANDLE hwnd, void *paint) { return 1; }
HANDLE GetWindowDC(HANDLE hwnd) { return 0; }
int ReleaseDC(HANDLE hwnd, HANDLE dc) { return 1; }
int PeekMessage(void *msg, HANDLE hwnd, unsigned min, unsigned max, unsigned remove) { return 0; }
int TrackMouseEvent(void *track) { return 0; }
int ShowScrollBar(HANDLE hwnd, int bar, int show) { return 0; }
int GetWindowRect(HANDLE hwnd, void *rect) { return 0; }
int SetWindowRgn(HANDLE hwnd, HANDLE rgn, int redraw) { return 0; }
int SetWindowPos(HANDLE hwnd, HANDLE after, int x, int y, int cx, int cy, int flags) { return 0; }

/* The usual frame sizes: SM_CXSIZEFRAME 32, SM_CYSIZEFRAME 33 and SM_CXPADDEDBORDER 92. */
int GetSystemMetrics(int index)
{
    switch (index)
    {
    case 32: case 33: return 4;
    case 92: return 4;
    default: return 0;
    }
}

/* gdi32 */
HANDLE CreateRectRgn(int left, int top, int right, int bottom) { return 0; }
HANDLE CreateCompatibleDC(HANDLE dc) { return 0; }
HANDLE CreateCompatibleBitmap(HANDLE dc, int width, int height) { return 0; }
HANDLE SelectObject(HANDLE dc, HANDLE obj) { return 0; }
int DeleteObject(HANDLE obj) { return 0; }
int DeleteDC(HANDLE dc) { return 0; }
int BitBlt(HANDLE dc, int x, int y, int cx, int cy, HANDLE src, int x1, int y1, unsigned rop) { return 0; }

/* kernel32 */
int GetLastError(void) { return 0; }

/* dwmapi: E_NOTIMPL, as where desktop composition is off */
int DwmSetWindowAttribute(HANDLE hwnd, int attribute, void *value, int size) { return (int)0x80004001; }
