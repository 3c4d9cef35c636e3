/*
 * Plain stand-in for the Windows user32.dll under Mono on Linux.
 *
 * The program P/Invokes user32.dll (BorderedPanel, RedrawSuppressingTabControl, MouseWheelFilter,
 * Program); Mono has no user32, so each of those calls would throw EntryPointNotFoundException.
 * The program's SQLMultiScript.exe.config maps user32.dll to this library (libuser32-standin.so),
 * built by the program's build with the machine's gcc. It exports exactly the functions the
 * program declares, with the same signatures. There is no Windows message queue here: a window
 * handle (HWND) under Mono's X11 WinForms driver is the id of the control's X client window, a
 * child of the control's "whole" X window, which also covers the border (the non-client area).
 *
 *   GetWindowDC      a device context for the whole window, border included, as Mono's
 *                    System.Drawing understands one: under libgdiplus an HDC is a GDI+ graphics,
 *                    and Graphics.FromHdc makes a new graphics on the same X drawable. So drawing
 *                    lands on the real window, through WinForms' own X connection, in order with
 *                    what WinForms draws; the part under the client area stays hidden by the
 *                    client window (X shows a child over its parent), the border shows. Without
 *                    an X display, or when the handle is no X window, it is a graphics on a 1x1
 *                    off-screen bitmap: drawing goes nowhere, but Graphics.FromHdc accepts it.
 *   ReleaseDC        frees a device context GetWindowDC made and sends the drawing to the X server;
 *                    1 when released, 0 for a device context it did not make.
 *   SendMessage      calls the window procedure of the window directly, through Mono's own
 *                    WinForms (XplatUI.SendMessage), and returns its result, as user32 does for a
 *                    window of the calling thread. Messages Mono's controls do not handle (such as
 *                    WM_SETREDRAW) change nothing. 0 when Mono's WinForms is not loaded.
 *   SetFocus         gives the keyboard focus to the window through Mono's WinForms
 *                    (XplatUI.SetFocus) and returns the window that had it; NULL when Mono's
 *                    WinForms is not loaded.
 *   WindowFromPoint  the deepest X window at the given screen point, found from the root window
 *                    (for a WinForms control that is its handle); NULL without an X display.
 *                    Note Mono's WM_MOUSEWHEEL carries the pointer position relative to the window
 *                    under the pointer, not on the screen, and is sent to the focused window.
 *   ShowWindowAsync  posts nothing (there is no message queue to post the show request to) and
 *                    returns FALSE, "not shown"; the program declares it but never calls it.
 *
 * X11, libgdiplus and the Mono runtime are all already loaded in the Mono process; they are reached
 * with dlopen/dlsym, so building needs nothing beyond gcc and the C library.
 */

#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>

typedef void *HWND;
typedef void *HDC;
typedef unsigned long XWindow;

typedef struct
{
    int x;
    int y;
} POINT;

/* ---- X11 ---- */

static void *x11_display;
static void *(*pXOpenDisplay)(const char *);
static int (*pXQueryTree)(void *, XWindow, XWindow *, XWindow *, XWindow **, unsigned int *);
static int (*pXTranslateCoordinates)(void *, XWindow, XWindow, int, int, int *, int *, XWindow *);
static XWindow (*pXDefaultRootWindow)(void *);
static int (*pXFree)(void *);
static int (*pXFlush)(void *);

static void *winforms_display(void);

static pthread_mutex_t init_lock = PTHREAD_MUTEX_INITIALIZER;

/* The X display: the connection of Mono's WinForms itself, so what is drawn here is ordered with
   what WinForms draws; a connection of our own (DISPLAY) when WinForms has none; else NULL. */
static void *display(void)
{
    static int tried, loaded;
    void *lib;

    pthread_mutex_lock(&init_lock);
    if (!tried)
    {
        tried = 1;
        lib = dlopen("libX11.so.6", RTLD_NOW);
        if (lib)
        {
            pXOpenDisplay = (void *(*)(const char *))dlsym(lib, "XOpenDisplay");
            pXQueryTree = (int (*)(void *, XWindow, XWindow *, XWindow *, XWindow **, unsigned int *))dlsym(lib, "XQueryTree");
            pXTranslateCoordinates = (int (*)(void *, XWindow, XWindow, int, int, int *, int *, XWindow *))dlsym(lib, "XTranslateCoordinates");
            pXDefaultRootWindow = (XWindow (*)(void *))dlsym(lib, "XDefaultRootWindow");
            pXFree = (int (*)(void *))dlsym(lib, "XFree");
            pXFlush = (int (*)(void *))dlsym(lib, "XFlush");
            loaded = pXOpenDisplay && pXQueryTree && pXTranslateCoordinates && pXDefaultRootWindow && pXFree && pXFlush;
        }
    }
    if (!x11_display && loaded)
    {
        x11_display = winforms_display();
        if (!x11_display)
            x11_display = pXOpenDisplay(NULL);
    }
    pthread_mutex_unlock(&init_lock);
    return x11_display;
}

/* The whole window (the client window's parent) of a WinForms handle; 0 when it is no X window. */
static XWindow whole_window(void *dpy, HWND hWnd)
{
    XWindow root, parent = 0, *children = NULL;
    unsigned int count;

    if (!pXQueryTree(dpy, (XWindow)(uintptr_t)hWnd, &root, &parent, &children, &count))
        return 0;
    if (children)
        pXFree(children);
    /* A top-level window with no parent left (never under Mono) is drawn on itself. */
    return parent && parent != root ? parent : (XWindow)(uintptr_t)hWnd;
}

/* ---- libgdiplus ---- */

#define PixelFormat32bppARGB 0x26200A

static int (*pGdipCreateFromXDrawable)(XWindow, void *, void **);
static int (*pGdipCreateBitmapFromScan0)(int, int, int, int, unsigned char *, void **);
static int (*pGdipGetImageGraphicsContext)(void *, void **);
static int (*pGdipDeleteGraphics)(void *);
static int (*pGdipDisposeImage)(void *);

static int gdiplus(void)
{
    static int tried, loaded;
    void *lib;

    pthread_mutex_lock(&init_lock);
    if (tried)
    {
        pthread_mutex_unlock(&init_lock);
        return loaded;
    }
    tried = 1;

    lib = dlopen("libgdiplus.so.0", RTLD_NOW);
    if (!lib)
        lib = dlopen("libgdiplus.so", RTLD_NOW);
    if (!lib)
    {
        pthread_mutex_unlock(&init_lock);
        return 0;
    }
    pGdipCreateFromXDrawable = (int (*)(XWindow, void *, void **))dlsym(lib, "GdipCreateFromXDrawable_linux");
    pGdipCreateBitmapFromScan0 = (int (*)(int, int, int, int, unsigned char *, void **))dlsym(lib, "GdipCreateBitmapFromScan0");
    pGdipGetImageGraphicsContext = (int (*)(void *, void **))dlsym(lib, "GdipGetImageGraphicsContext");
    pGdipDeleteGraphics = (int (*)(void *))dlsym(lib, "GdipDeleteGraphics");
    pGdipDisposeImage = (int (*)(void *))dlsym(lib, "GdipDisposeImage");
    loaded = pGdipCreateFromXDrawable && pGdipCreateBitmapFromScan0 && pGdipGetImageGraphicsContext
             && pGdipDeleteGraphics && pGdipDisposeImage;
    pthread_mutex_unlock(&init_lock);
    return loaded;
}

/* The device contexts handed out and not yet released; WinForms may paint on several threads. */
static pthread_mutex_t dcs_lock = PTHREAD_MUTEX_INITIALIZER;

struct dc
{
    HDC hdc;
    void *bitmap; /* the off-screen bitmap, or NULL for a window */
    struct dc *next;
};

static struct dc *dcs;

HDC GetWindowDC(HWND hWnd)
{
    void *dpy, *graphics = NULL, *bitmap = NULL;
    XWindow window;
    struct dc *entry;

    if (!gdiplus())
        return NULL;

    dpy = hWnd ? display() : NULL;
    window = dpy ? whole_window(dpy, hWnd) : 0;
    if (!window || pGdipCreateFromXDrawable(window, dpy, &graphics) != 0)
    {
        graphics = NULL;
        if (pGdipCreateBitmapFromScan0(1, 1, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
            return NULL;
        if (pGdipGetImageGraphicsContext(bitmap, &graphics) != 0)
        {
            pGdipDisposeImage(bitmap);
            return NULL;
        }
    }

    entry = (struct dc *)malloc(sizeof *entry);
    if (!entry)
    {
        pGdipDeleteGraphics(graphics);
        if (bitmap)
            pGdipDisposeImage(bitmap);
        return NULL;
    }
    entry->hdc = graphics;
    entry->bitmap = bitmap;
    pthread_mutex_lock(&dcs_lock);
    entry->next = dcs;
    dcs = entry;
    pthread_mutex_unlock(&dcs_lock);
    return graphics;
}

int ReleaseDC(HWND hWnd, HDC hDC)
{
    struct dc **link, *entry = NULL;

    pthread_mutex_lock(&dcs_lock);
    for (link = &dcs; *link; link = &(*link)->next)
    {
        if ((*link)->hdc == hDC)
        {
            entry = *link;
            *link = entry->next;
            break;
        }
    }
    pthread_mutex_unlock(&dcs_lock);

    if (entry)
    {
        pGdipDeleteGraphics(entry->hdc);
        if (entry->bitmap)
            pGdipDisposeImage(entry->bitmap);
        else
            pXFlush(x11_display);
        free(entry);
        return 1;
    }
    return 0;
}

/* ---- Mono's WinForms, through the embedding API of the running Mono ---- */

static void *(*pmono_image_loaded)(const char *);
static void *(*pmono_class_from_name)(void *, const char *, const char *);
static void *(*pmono_class_get_method_from_name)(void *, const char *, int);
static void *(*pmono_class_get_field_from_name)(void *, const char *);
static void *(*pmono_domain_get)(void);
static void *(*pmono_class_vtable)(void *, void *);
static void (*pmono_field_static_get_value)(void *, void *, void *);
static void *(*pmono_runtime_invoke)(void *, void *, void **, void **);
static void *(*pmono_object_unbox)(void *);

/* The class System.Windows.Forms.<name> of the running Mono, or NULL outside Mono's WinForms. */
static void *winforms_class(const char *name)
{
    void *image;

    if (!pmono_runtime_invoke)
    {
        pmono_image_loaded = (void *(*)(const char *))dlsym(RTLD_DEFAULT, "mono_image_loaded");
        pmono_class_from_name = (void *(*)(void *, const char *, const char *))dlsym(RTLD_DEFAULT, "mono_class_from_name");
        pmono_class_get_method_from_name = (void *(*)(void *, const char *, int))dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
        pmono_class_get_field_from_name = (void *(*)(void *, const char *))dlsym(RTLD_DEFAULT, "mono_class_get_field_from_name");
        pmono_domain_get = (void *(*)(void))dlsym(RTLD_DEFAULT, "mono_domain_get");
        pmono_class_vtable = (void *(*)(void *, void *))dlsym(RTLD_DEFAULT, "mono_class_vtable");
        pmono_field_static_get_value = (void (*)(void *, void *, void *))dlsym(RTLD_DEFAULT, "mono_field_static_get_value");
        pmono_object_unbox = (void *(*)(void *))dlsym(RTLD_DEFAULT, "mono_object_unbox");
        if (!pmono_image_loaded || !pmono_class_from_name || !pmono_class_get_method_from_name
            || !pmono_class_get_field_from_name || !pmono_domain_get || !pmono_class_vtable
            || !pmono_field_static_get_value || !pmono_object_unbox)
            return NULL;
        pmono_runtime_invoke = (void *(*)(void *, void *, void **, void **))dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
        if (!pmono_runtime_invoke)
            return NULL;
    }

    image = pmono_image_loaded("System.Windows.Forms");
    if (!image)
        return NULL;
    return pmono_class_from_name(image, "System.Windows.Forms", name);
}

/* The static method System.Windows.Forms.XplatUI.<name> with <params> parameters, or NULL. */
static void *xplatui_method(const char *name, int params)
{
    void *klass = winforms_class("XplatUI");

    return klass ? pmono_class_get_method_from_name(klass, name, params) : NULL;
}

/* The X display of Mono's X11 WinForms driver (XplatUIX11.DisplayHandle), or NULL. */
static void *winforms_display(void)
{
    void *klass = winforms_class("XplatUIX11"), *field, *vtable, *dpy = NULL;

    if (!klass)
        return NULL;
    field = pmono_class_get_field_from_name(klass, "DisplayHandle");
    vtable = field ? pmono_class_vtable(pmono_domain_get(), klass) : NULL;
    if (vtable)
        pmono_field_static_get_value(vtable, field, &dpy);
    return dpy;
}

/* Calls an XplatUI method returning IntPtr; 0 when it cannot be called or throws. */
static intptr_t invoke_intptr(void *method, void **args)
{
    void *exception = NULL, *result;

    result = pmono_runtime_invoke(method, NULL, args, &exception);
    if (exception || !result)
        return 0;
    return *(intptr_t *)pmono_object_unbox(result);
}

intptr_t SendMessage(HWND hWnd, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
    static void *method;
    int message = (int)msg;
    void *args[4];

    if (!method)
        method = xplatui_method("SendMessage", 4);
    if (!method)
        return 0;

    args[0] = &hWnd;
    args[1] = &message;
    args[2] = &wParam;
    args[3] = &lParam;
    return invoke_intptr(method, args);
}

HWND SetFocus(HWND hWnd)
{
    static void *get_focus, *set_focus;
    void *exception = NULL, *args[1];
    HWND previous;

    if (!get_focus)
        get_focus = xplatui_method("GetFocus", 0);
    if (!set_focus)
        set_focus = xplatui_method("SetFocus", 1);
    if (!get_focus || !set_focus)
        return NULL;

    previous = (HWND)invoke_intptr(get_focus, NULL);
    args[0] = &hWnd;
    pmono_runtime_invoke(set_focus, NULL, args, &exception);
    return exception ? NULL : previous;
}

HWND WindowFromPoint(POINT pt)
{
    void *dpy = display();
    XWindow root, window, child;
    int x, y;

    if (!dpy)
        return NULL;

    /* Walk down from the root, each step to the child that holds the point. */
    root = pXDefaultRootWindow(dpy);
    window = root;
    for (;;)
    {
        child = 0;
        if (!pXTranslateCoordinates(dpy, root, window, pt.x, pt.y, &x, &y, &child) || !child)
            break;
        window = child;
    }
    return (HWND)(uintptr_t)window;
}

int ShowWindowAsync(HWND hWnd, int nCmdShow)
{
    return 0;
}
