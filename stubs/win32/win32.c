/* Stand-in for the Windows API calls VBE Tools makes (user32, kernel32, gdi32), for Mono on Linux.
 * It keeps what the host tells it through the real API's own setters: the foreground window
 * (SetForegroundWindow), a window's parent and size (SetParent, MoveWindow), and the hot keys
 * registered. HotKeyId is the one export Windows lacks: the host asks it which hot key a key
 * press fires, as Windows would decide before sending WM_HOTKEY. */
#include <stdint.h>
#include <string.h>

#define MAX_ITEMS 256
typedef intptr_t HWND;

static HWND foreground;
static struct { HWND hwnd, parent; int width, height; } windows[MAX_ITEMS];
static int window_count;
static struct { HWND hwnd; int id; unsigned mods, vk; } hotkeys[MAX_ITEMS];
static int hotkey_count;
static unsigned short next_atom = 0xC000;

static int window_index(HWND hwnd, int create)
{
    for (int i = 0; i < window_count; i++)
        if (windows[i].hwnd == hwnd) return i;
    if (!create || window_count == MAX_ITEMS) return -1;
    memset(&windows[window_count], 0, sizeof windows[0]);
    windows[window_count].hwnd = hwnd;
    return window_count++;
}

HWND GetForegroundWindow(void) { return foreground; }
int SetForegroundWindow(HWND hwnd) { foreground = hwnd; return 1; }
int64_t LockWindowUpdate(HWND hwnd) { (void)hwnd; return 1; }

HWND GetParent(HWND hwnd)
{
    int i = window_index(hwnd, 0);
    return i < 0 ? 0 : windows[i].parent;
}

HWND SetParent(HWND child, HWND parent)
{
    int i = window_index(child, 1);
    if (i < 0) return 0;
    HWND old = windows[i].parent;
    windows[i].parent = parent;
    return old;
}

int MoveWindow(HWND hwnd, int x, int y, int width, int height, int repaint)
{
    (void)x; (void)y; (void)repaint;
    int i = window_index(hwnd, 1);
    if (i < 0) return 0;
    windows[i].width = width;
    windows[i].height = height;
    return 1;
}

typedef struct { int left, top, right, bottom; } RECT;
int GetClientRect(HWND hwnd, RECT *rect)
{
    int i = window_index(hwnd, 0);
    if (i < 0) return 0;
    rect->left = rect->top = 0;
    rect->right = windows[i].width;
    rect->bottom = windows[i].height;
    return 1;
}

/* Windows refuses a second registration of an id for the same window, and of a key combination
 * that is registered already. */
int RegisterHotKey(HWND hwnd, int id, unsigned mods, unsigned vk)
{
    for (int i = 0; i < hotkey_count; i++)
        if ((hotkeys[i].hwnd == hwnd && hotkeys[i].id == id) || (hotkeys[i].mods == mods && hotkeys[i].vk == vk))
            return 0;
    if (hotkey_count == MAX_ITEMS) return 0;
    hotkeys[hotkey_count].hwnd = hwnd;
    hotkeys[hotkey_count].id = id;
    hotkeys[hotkey_count].mods = mods;
    hotkeys[hotkey_count].vk = vk;
    hotkey_count++;
    return 1;
}

int UnregisterHotKey(HWND hwnd, int id)
{
    for (int i = 0; i < hotkey_count; i++)
        if (hotkeys[i].hwnd == hwnd && hotkeys[i].id == id) {
            hotkeys[i] = hotkeys[--hotkey_count];
            return 1;
        }
    return 0;
}

/* A destroyed window loses its hot keys, as Windows frees them. */
int DestroyWindow(HWND hwnd)
{
    for (int i = hotkey_count - 1; i >= 0; i--)
        if (hotkeys[i].hwnd == hwnd) hotkeys[i] = hotkeys[--hotkey_count];
    int w = window_index(hwnd, 0);
    if (w >= 0) windows[w] = windows[--window_count];
    return 1;
}

/* The id of the hot key registered for these modifiers and key, and its window; 0 when none. */
int HotKeyId(unsigned mods, unsigned vk, HWND *hwnd)
{
    for (int i = 0; i < hotkey_count; i++)
        if (hotkeys[i].mods == mods && hotkeys[i].vk == vk) {
            *hwnd = hotkeys[i].hwnd;
            return hotkeys[i].id;
        }
    return 0;
}

/* Each new atom gets a new number from the string-atom range. */
unsigned short GlobalAddAtom(const void *name) { (void)name; return next_atom++; }
unsigned short GlobalDeleteAtom(unsigned short atom) { (void)atom; return 0; }

/* Device contexts are not kept: any window's DC reports a 96 DPI screen. */
HWND GetDC(HWND hwnd) { return hwnd ? hwnd : 1; }
int ReleaseDC(HWND hwnd, HWND dc) { (void)hwnd; (void)dc; return 1; }

#define LOGPIXELSX 88
#define LOGPIXELSY 90
int GetDeviceCaps(HWND dc, int index)
{
    (void)dc;
    return index == LOGPIXELSX || index == LOGPIXELSY ? 96 : 0;
}
