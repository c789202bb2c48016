/* Stand-in for user32.dll, the Windows window library, for the 472 helper (007) under Mono: 472/App.config maps
 * "user32.dll" to this libuser32.so, which 472/472.csproj builds with gcc. It exports only what Form1 calls.
 * FindWindow answers from the titles of the X11 windows (Mono's WinForms windows are X11 windows); the others
 * answer as Windows does when nothing needs doing. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* Windows strings are UTF-16 (CharSet.Unicode); X11 titles and Mono's Ansi strings are UTF-8. */
static void to_utf8(const uint16_t *s, char *out, size_t size)
{
    size_t n = 0;
    for (; *s && n + 4 < size; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | c >> 6);
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | c >> 12);
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | c >> 18);
            out[n++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
}

static int has_title(Display *d, Window w, const char *title)
{
    Atom names[2] = { XInternAtom(d, "_NET_WM_NAME", False), XA_WM_NAME };
    int found = 0;
    for (int i = 0; i < 2 && !found; i++) {
        Atom type;
        int format;
        unsigned long length, after;
        unsigned char *name = NULL;
        if (XGetWindowProperty(d, w, names[i], 0, 1024, False, AnyPropertyType, &type, &format, &length, &after,
                               &name) == Success && name) {
            found = format == 8 && length == strlen(title) && memcmp(name, title, length) == 0;
            XFree(name);
        }
    }
    return found;
}

static Window find(Display *d, Window w, const char *title)
{
    if (has_title(d, w, title))
        return w;
    Window root, parent, *children = NULL, found = 0;
    unsigned int count;
    if (XQueryTree(d, w, &root, &parent, &children, &count)) {
        for (unsigned int i = 0; i < count && !found; i++)
            found = find(d, children[i], title);
        if (children)
            XFree(children);
    }
    return found;
}

/* The X11 window whose title is lpWindowName, or 0; the class name is not looked at. */
void *FindWindowW(const uint16_t *lpClassName, const uint16_t *lpWindowName)
{
    char title[1024];
    Display *d;
    Window found;
    (void)lpClassName;
    if (!lpWindowName || !(d = XOpenDisplay(NULL)))
        return NULL;
    to_utf8(lpWindowName, title, sizeof title);
    found = find(d, DefaultRootWindow(d), title);
    XCloseDisplay(d);
    return (void *)found;
}

void *FindWindow(const uint16_t *lpClassName, const uint16_t *lpWindowName)
{
    return FindWindowW(lpClassName, lpWindowName);
}

/* Numbers from 0xC000 on, the same one for the same string. */
int RegisterWindowMessage(const char *lpString)
{
    static char *names[0x4000];
    static int count;
    int i = 0;
    while (i < count && strcmp(names[i], lpString) != 0)
        i++;
    if (i == count && count < 0x4000)
        names[count++] = strdup(lpString);
    return 0xC000 + i;
}

int RegisterWindowMessageW(const uint16_t *lpString)
{
    char name[1024];
    to_utf8(lpString, name, sizeof name);
    return RegisterWindowMessage(name);
}

int ShowWindowAsync(void *hWnd, int nCmdShow)
{
    (void)hWnd;
    (void)nCmdShow;
    return 1;
}

/* No Windows message queue here: never a message. */
int PeekMessageW(void *lpMsg, void *hWnd, unsigned wMsgFilterMin, unsigned wMsgFilterMax, unsigned wRemoveMsg)
{
    (void)lpMsg;
    (void)hWnd;
    (void)wMsgFilterMin;
    (void)wMsgFilterMax;
    (void)wRemoveMsg;
    return 0;
}

int PeekMessage(void *lpMsg, void *hWnd, unsigned wMsgFilterMin, unsigned wMsgFilterMax, unsigned wRemoveMsg)
{
    return PeekMessageW(lpMsg, hWnd, wMsgFilterMin, wMsgFilterMax, wRemoveMsg);
}
