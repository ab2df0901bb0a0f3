/*
 * Stand-in for the Windows DLLs that AirClick calls (user32, gdi32, winmm, setupapi, hid,
 * kernel32), so that the program runs under Mono on Linux. Mono finds it as libuser32.so,
 * libwinmm.so, libsetupapi.so and libhid.so on LD_LIBRARY_PATH, and as libwin32.so for
 * kernel32.dll and gdi32.dll through the dllmap in AirClick.exe.config.
 *
 * Windows are X11 windows on the display: FindWindowA looks them up by WM_CLASS class and
 * name, SendMessageA hands a message to the stand-in program serving the window (see
 * standin_protocol.h), UpdateLayeredWindow draws a bitmap into one. The mixer holds one
 * volume control, 0-65535, starting at AIRCLICK_MIXER_VOLUME (default 32767).
 *
 * The stand-in remote: one HID device, present only when these are all set:
 *   AIRCLICK_REMOTE_FIFO           a FIFO whose bytes are the remote's input reports
 *   AIRCLICK_REMOTE_VID, _PID      vendor and product id it reports (hex)
 *   AIRCLICK_REMOTE_VERSION        its version number (hex)
 *   AIRCLICK_REMOTE_REPORT_LENGTH  its input report length in bytes
 * Its path holds vid_XXXX&pid_YYYY; CreateFileA on that path opens the FIFO read/write
 * through Mono's own IO layer (System.IO.File.Open), so reads wait for bytes.
 * The remote is plugged in while its FIFO exists (stubs/remote/remote unplug, replug). A thread
 * started with the first device enumeration watches it: on unplug the opened handles' reads
 * fail, as reads of a removed device do; on replug it posts WM_DEVICECHANGE
 * (DBT_DEVNODES_CHANGED) to the program's top-level windows, as Windows does.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <dirent.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <pthread.h>
#include <signal.h>
#include <unistd.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <X11/extensions/XTest.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>
#include <mono/metadata/threads.h>
#include "standin_protocol.h"

typedef int BOOL;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { int cbSize; GUID InterfaceClassGuid; int Flags; intptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { int Size; uint16_t VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;
typedef struct {
    int16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength;
    int16_t Reserved[17];
    int16_t Counts[10];
} HIDP_CAPS;

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define HIDP_STATUS_SUCCESS 0x110000

static const GUID HidGuid = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

/* ---- the stand-in remote's configuration ---- */

static int env_number(const char *name, int base)
{
    const char *v = getenv(name);
    return v && *v ? (int)strtol(v, NULL, base) : -1;
}

static int fifo_exists(const char *fifo)
{
    struct stat st;
    return fifo && *fifo && stat(fifo, &st) == 0 && S_ISFIFO(st.st_mode);
}

static int remote_present(void)
{
    return fifo_exists(getenv("AIRCLICK_REMOTE_FIFO")) && env_number("AIRCLICK_REMOTE_VID", 16) >= 0
        && env_number("AIRCLICK_REMOTE_PID", 16) >= 0
        && env_number("AIRCLICK_REMOTE_VERSION", 16) >= 0
        && env_number("AIRCLICK_REMOTE_REPORT_LENGTH", 10) > 0;
}

static void remote_path(char *buf, size_t size)
{
    snprintf(buf, size, "\\\\?\\hid#vid_%04x&pid_%04x#stand-in#{4d1e55b2-f16f-11cf-88cb-001111000030}",
             env_number("AIRCLICK_REMOTE_VID", 16), env_number("AIRCLICK_REMOTE_PID", 16));
}

/* ---- hid.dll ---- */

void HidD_GetHidGuid(GUID *guid) { *guid = HidGuid; }

/* The device's handles, opened by CreateFileA: the Mono handle (its file descriptor) and the FileStream holding it. */
#define MAX_OPEN 8
static struct { intptr_t handle; uint32_t gchandle; } opened[MAX_OPEN];
static pthread_mutex_t opened_lock = PTHREAD_MUTEX_INITIALIZER;

static int is_remote_handle(intptr_t h)
{
    for (int i = 0; i < MAX_OPEN; i++)
        if (opened[i].gchandle && opened[i].handle == h) return 1;
    return 0;
}

BOOL HidD_GetAttributes(intptr_t device, HIDD_ATTRIBUTES *attributes)
{
    if (!is_remote_handle(device)) return 0;
    attributes->VendorID = (uint16_t)env_number("AIRCLICK_REMOTE_VID", 16);
    attributes->ProductID = (uint16_t)env_number("AIRCLICK_REMOTE_PID", 16);
    attributes->VersionNumber = (uint16_t)env_number("AIRCLICK_REMOTE_VERSION", 16);
    return 1;
}

/* The preparsed data is the report length, read when the device was opened. */
BOOL HidD_GetPreparsedData(intptr_t device, int **preparsed)
{
    if (!is_remote_handle(device)) return 0;
    *preparsed = malloc(sizeof(int));
    **preparsed = env_number("AIRCLICK_REMOTE_REPORT_LENGTH", 10);
    return 1;
}

BOOL HidD_FreePreparsedData(int *preparsed) { free(preparsed); return 1; }

int HidP_GetCaps(int *preparsed, HIDP_CAPS *caps)
{
    memset(caps, 0, sizeof(*caps));
    caps->UsagePage = 0x0C;
    caps->Usage = 0x01;
    caps->InputReportByteLength = (int16_t)*preparsed;
    return HIDP_STATUS_SUCCESS;
}

/* ---- setupapi.dll ---- */

static int device_info_set;
static void start_watching_remote(void);

void *SetupDiGetClassDevsA(GUID *guid, const char *enumerator, void *parent, int flags)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    pthread_once(&once, start_watching_remote);
    return &device_info_set;
}

BOOL SetupDiEnumDeviceInterfaces(void *set, void *info, GUID *guid, int index, SP_DEVICE_INTERFACE_DATA *data)
{
    if (index != 0 || !remote_present() || memcmp(guid, &HidGuid, sizeof(GUID)) != 0) return 0;
    data->InterfaceClassGuid = HidGuid;
    data->Flags = 1;                 /* SPINT_ACTIVE */
    data->Reserved = index + 1;      /* marks data filled by an enumeration */
    return 1;
}

BOOL SetupDiGetDeviceInterfaceDetailA(void *set, SP_DEVICE_INTERFACE_DATA *data, char *detail,
                                      int detailSize, int *requiredSize, void *info)
{
    char path[160];
    if (data->Reserved != 1 || !remote_present()) return 0;
    remote_path(path, sizeof path);
    int required = 4 + (int)strlen(path) + 1;   /* cbSize, then DevicePath */
    if (requiredSize) *requiredSize = required;
    if (!detail || detailSize < required) return 0;
    strcpy(detail + 4, path);
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(void *set) { return 1; }

/* ---- kernel32.dll ---- */

static MonoObject *invoke(MonoClass *klass, const char *method, int argc, MonoObject *target, void **args)
{
    MonoMethod *m = mono_class_get_method_from_name(klass, method, argc);
    MonoObject *exc = NULL;
    MonoObject *result = m ? mono_runtime_invoke(m, target, args, &exc) : NULL;
    return exc ? NULL : result;
}

intptr_t CreateFileA(const char *name, unsigned access, int share, void *security, int creation, int flags, void *tmpl)
{
    char path[160];
    if (!remote_present()) return INVALID_HANDLE_VALUE;
    remote_path(path, sizeof path);
    if (strcasecmp(name, path) != 0) return INVALID_HANDLE_VALUE;

    MonoImage *corlib = mono_get_corlib();
    MonoClass *file = mono_class_from_name(corlib, "System.IO", "File");
    MonoClass *stream = mono_class_from_name(corlib, "System.IO", "FileStream");
    int mode = 3 /* Open */, rw = 3 /* ReadWrite */, shared = 3 /* ReadWrite */;
    void *args[] = { mono_string_new(mono_domain_get(), getenv("AIRCLICK_REMOTE_FIFO")), &mode, &rw, &shared };
    MonoObject *fs = invoke(file, "Open", 4, NULL, args);
    if (!fs) return INVALID_HANDLE_VALUE;
    MonoObject *boxed = invoke(stream, "get_Handle", 0, fs, NULL);
    if (!boxed) return INVALID_HANDLE_VALUE;
    intptr_t handle = *(intptr_t *)mono_object_unbox(boxed);
    pthread_mutex_lock(&opened_lock);
    for (int i = 0; i < MAX_OPEN; i++)
        if (!opened[i].gchandle) {
            opened[i].handle = handle;
            opened[i].gchandle = mono_gchandle_new(fs, 0);
            pthread_mutex_unlock(&opened_lock);
            return handle;
        }
    pthread_mutex_unlock(&opened_lock);
    return INVALID_HANDLE_VALUE;
}

BOOL CloseHandle(intptr_t h)
{
    pthread_mutex_lock(&opened_lock);
    for (int i = 0; i < MAX_OPEN; i++)
        if (opened[i].gchandle && opened[i].handle == h) {
            MonoObject *fs = mono_gchandle_get_target(opened[i].gchandle);
            invoke(mono_class_from_name(mono_get_corlib(), "System.IO", "Stream"), "Dispose", 0, fs, NULL);
            mono_gchandle_free(opened[i].gchandle);
            opened[i].gchandle = 0;
            pthread_mutex_unlock(&opened_lock);
            return 1;
        }
    pthread_mutex_unlock(&opened_lock);
    return 0;
}

static void interrupted(int signal) { }

/* Interrupts the threads waiting in read() on fd: Mono then tries the read again. */
static void interrupt_readers(int fd)
{
    DIR *tasks = opendir("/proc/self/task");
    struct dirent *task;
    while (tasks && (task = readdir(tasks))) {
        char path[300];
        long call, argument;
        snprintf(path, sizeof path, "/proc/self/task/%s/syscall", task->d_name);
        FILE *f = fopen(path, "r");
        if (f && fscanf(f, "%ld %lx", &call, &argument) == 2 && call == SYS_read && argument == fd)
            syscall(SYS_tgkill, getpid(), atoi(task->d_name), SIGURG);
        if (f) fclose(f);
    }
    if (tasks) closedir(tasks);
}

/*
 * Unplugged: each opened handle's descriptor now refers to a directory, so its reads fail
 * (EISDIR, an IOException in Mono); a read already waiting on the FIFO is interrupted to fail too.
 */
static void unplug_remote(void)
{
    int directory = open("/", O_RDONLY | O_DIRECTORY);
    pthread_mutex_lock(&opened_lock);
    for (int i = 0; i < MAX_OPEN; i++)
        if (opened[i].gchandle) dup2(directory, (int)opened[i].handle);
    for (int round = 0; round < 10; round++, usleep(20000))
        for (int i = 0; i < MAX_OPEN; i++)
            if (opened[i].gchandle) interrupt_readers((int)opened[i].handle);
    pthread_mutex_unlock(&opened_lock);
    close(directory);
}

#define WM_DEVICECHANGE 0x0219
#define DBT_DEVNODES_CHANGED 7

/* Replugged: posts WM_DEVICECHANGE to each open form (Application.OpenForms) through Mono's XplatUI. */
static void replug_remote(void)
{
    MonoThread *thread = mono_thread_attach(mono_get_root_domain());
    MonoImage *forms = mono_image_loaded("System.Windows.Forms");
    MonoClass *application = forms ? mono_class_from_name(forms, "System.Windows.Forms", "Application") : NULL;
    MonoClass *control = forms ? mono_class_from_name(forms, "System.Windows.Forms", "Control") : NULL;
    MonoClass *xplatui = forms ? mono_class_from_name(forms, "System.Windows.Forms", "XplatUI") : NULL;
    MonoClass *collection = mono_class_from_name(mono_get_corlib(), "System.Collections", "ReadOnlyCollectionBase");
    MonoClass *list = mono_class_from_name(mono_get_corlib(), "System.Collections", "ArrayList");
    MonoObject *open = application ? invoke(application, "get_OpenForms", 0, NULL, NULL) : NULL;
    MonoObject *all = open ? invoke(collection, "get_InnerList", 0, open, NULL) : NULL;
    MonoObject *count = all ? invoke(list, "get_Count", 0, all, NULL) : NULL;
    for (int i = 0; count && i < *(int *)mono_object_unbox(count); i++) {
        void *index[] = { &i };
        MonoObject *form = invoke(list, "get_Item", 1, all, index);
        MonoObject *created = form ? invoke(control, "get_IsHandleCreated", 0, form, NULL) : NULL;
        MonoObject *handle = created && *(MonoBoolean *)mono_object_unbox(created)
            ? invoke(control, "get_Handle", 0, form, NULL) : NULL;
        if (!handle) continue;
        int msg = WM_DEVICECHANGE;
        intptr_t wparam = DBT_DEVNODES_CHANGED, lparam = 0;
        void *args[] = { mono_object_unbox(handle), &msg, &wparam, &lparam };
        invoke(xplatui, "PostMessage", 4, NULL, args);
    }
    mono_thread_detach(thread);
}

static void *watch_remote(void *fifo)
{
    int was = fifo_exists(fifo);
    for (;;) {
        usleep(50000);
        int is = fifo_exists(fifo);
        if (was && !is) unplug_remote();
        if (!was && is) replug_remote();
        was = is;
    }
    return NULL;
}

static void start_watching_remote(void)
{
    pthread_t thread;
    struct sigaction action = { .sa_handler = interrupted };   /* no SA_RESTART: reads are interrupted */
    sigaction(SIGURG, &action, NULL);
    const char *fifo = getenv("AIRCLICK_REMOTE_FIFO");
    if (fifo && *fifo && pthread_create(&thread, NULL, watch_remote, strdup(fifo)) == 0)
        pthread_detach(thread);
}

/* ---- user32.dll ---- */

static Display *display(void)
{
    static Display *d;
    if (!d) {
        XInitThreads();
        d = XOpenDisplay(NULL);
    }
    return d;
}

static int window_matches(Display *d, Window w, const char *klass, const char *title)
{
    if (klass) {
        XClassHint hint;
        if (!XGetClassHint(d, w, &hint)) return 0;
        int same = hint.res_class && strcmp(hint.res_class, klass) == 0;
        XFree(hint.res_name);
        XFree(hint.res_class);
        if (!same) return 0;
    }
    if (title) {
        char *name = NULL;
        int same = XFetchName(d, w, &name) && name && strcmp(name, title) == 0;
        if (name) XFree(name);
        if (!same) return 0;
    }
    return 1;
}

/* The child of parent (the root window when 0) after `after` whose class and name match. */
intptr_t FindWindowExA(intptr_t parent, intptr_t after, const char *klass, const char *title)
{
    Display *d = display();
    Window root, up, *children = NULL;
    unsigned int count = 0;
    intptr_t found = 0;
    if (!d) return 0;
    if (!XQueryTree(d, parent ? (Window)parent : DefaultRootWindow(d), &root, &up, &children, &count)) return 0;
    unsigned int i = 0;
    if (after)
        while (i < count && children[i++] != (Window)after) ;
    for (; i < count && !found; i++)
        if (window_matches(d, children[i], klass, title)) found = (intptr_t)children[i];
    if (children) XFree(children);
    return found;
}

intptr_t FindWindowA(const char *klass, const char *title)
{
    return FindWindowExA(0, 0, klass, title);
}

/* ---- winmm.dll: one mixer device, one speakers line, one volume control ---- */

#define MIXER_MAX 65535
static int mixer_volume = -1;

static int *volume_level(void)
{
    if (mixer_volume < 0) {
        int start = env_number("AIRCLICK_MIXER_VOLUME", 10);
        mixer_volume = start < 0 ? MIXER_MAX / 2 : start > MIXER_MAX ? MIXER_MAX : start;
    }
    return &mixer_volume;
}

#define WM_APPCOMMAND 0x0319
#define APPCOMMAND_VOLUME_DOWN 9
#define APPCOMMAND_VOLUME_UP 10

/* Hands the message to the stand-in program whose top-level window holds hwnd. */
intptr_t SendMessageA(intptr_t hwnd, unsigned msg, intptr_t wparam, intptr_t lparam)
{
    Display *d = display();
    if (!hwnd || !d) return 0;
    if (msg == WM_APPCOMMAND) {
        int command = (int)((lparam >> 16) & 0x0FFF), step = (MIXER_MAX + 1) / 50;
        int *level = volume_level();
        if (command == APPCOMMAND_VOLUME_UP) *level = *level + step > MIXER_MAX ? MIXER_MAX : *level + step;
        if (command == APPCOMMAND_VOLUME_DOWN) *level = *level - step < 0 ? 0 : *level - step;
    }

    Window w = (Window)hwnd, root, up, *children;
    unsigned int count;
    Atom property = XInternAtom(d, STANDIN_SOCKET_PROPERTY, False);
    char path[sizeof(((struct sockaddr_un *)0)->sun_path)] = "";
    while (w && !path[0]) {
        Atom type;
        int format;
        unsigned long items, rest;
        unsigned char *value = NULL;
        if (XGetWindowProperty(d, w, property, 0, sizeof path, False, XA_STRING, &type, &format,
                               &items, &rest, &value) == Success && value) {
            snprintf(path, sizeof path, "%s", (char *)value);
        }
        if (value) XFree(value);
        if (!XQueryTree(d, w, &root, &up, &children, &count)) break;
        if (children) XFree(children);
        w = up == root ? 0 : up;
    }
    if (!path[0]) return 0;

    struct sockaddr_un address = { .sun_family = AF_UNIX };
    struct standin_message message = { hwnd, msg, wparam, lparam };
    int64_t result = 0;
    strcpy(address.sun_path, path);
    int s = socket(AF_UNIX, SOCK_STREAM, 0);
    if (s < 0) return 0;
    if (connect(s, (struct sockaddr *)&address, sizeof address) == 0
        && write(s, &message, sizeof message) == sizeof message
        && read(s, &result, sizeof result) != sizeof result)
        result = 0;
    close(s);
    return (intptr_t)result;
}

#define MOUSEEVENTF_LEFTDOWN 0x02
#define MOUSEEVENTF_LEFTUP 0x04
#define MOUSEEVENTF_RIGHTDOWN 0x08
#define MOUSEEVENTF_RIGHTUP 0x10

/* Presses and releases mouse buttons where the pointer is, through XTest. */
void mouse_event(int flags, int dx, int dy, int data, void *extra)
{
    Display *d = display();
    if (!d) return;
    if (flags & MOUSEEVENTF_LEFTDOWN) XTestFakeButtonEvent(d, 1, True, CurrentTime);
    if (flags & MOUSEEVENTF_LEFTUP) XTestFakeButtonEvent(d, 1, False, CurrentTime);
    if (flags & MOUSEEVENTF_RIGHTDOWN) XTestFakeButtonEvent(d, 3, True, CurrentTime);
    if (flags & MOUSEEVENTF_RIGHTUP) XTestFakeButtonEvent(d, 3, False, CurrentTime);
    XFlush(d);
}

/* ---- user32 and gdi32: device contexts and the layered window ---- */

/* A memory DC holds the bitmap selected into it: under Mono a libgdiplus image. */
typedef struct { void *bitmap; } DC;
static DC screen_dc;

intptr_t GetDC(intptr_t hwnd) { return (intptr_t)&screen_dc; }
int ReleaseDC(intptr_t hwnd, intptr_t hdc) { return 1; }
intptr_t CreateCompatibleDC(intptr_t hdc) { return (intptr_t)calloc(1, sizeof(DC)); }
BOOL DeleteDC(intptr_t hdc) { if (hdc && hdc != (intptr_t)&screen_dc) free((DC *)hdc); return 1; }

intptr_t SelectObject(intptr_t hdc, intptr_t object)
{
    DC *dc = (DC *)hdc;
    void *old = dc->bitmap;
    dc->bitmap = (void *)object;
    return (intptr_t)old;
}

typedef struct { unsigned width, height; int stride, format; void *scan0; uintptr_t reserved; } BitmapData;
static void *gdiplus(const char *name)
{
    static void *library;
    if (!library) library = dlopen("libgdiplus.so.0", RTLD_NOW);
    return library ? dlsym(library, name) : NULL;
}

BOOL DeleteObject(intptr_t object)
{
    int (*dispose)(void *) = gdiplus("GdipDisposeImage");
    return object && dispose && dispose((void *)object) == 0;
}

typedef struct { int x, y; } POINT;
typedef struct { int cx, cy; } SIZE;
typedef struct { uint8_t BlendOp, BlendFlags, SourceConstantAlpha, AlphaFormat; } BLENDFUNCTION;
#define PixelFormat32bppARGB 0x26200A

/*
 * Moves the window hwnd (its top-level window) to pptDst with psize and draws the source DC's
 * bitmap into it, each pixel blended by its alpha and SourceConstantAlpha over black.
 */
BOOL UpdateLayeredWindow(intptr_t hwnd, intptr_t hdcDst, POINT *pptDst, SIZE *psize, intptr_t hdcSrc,
                         POINT *pptSrc, int crKey, BLENDFUNCTION *blend, int flags)
{
    Display *d = display();
    DC *src = (DC *)hdcSrc;
    int (*lock)(void *, const int *, unsigned, int, BitmapData *) = gdiplus("GdipBitmapLockBits");
    int (*unlock)(void *, BitmapData *) = gdiplus("GdipBitmapUnlockBits");
    if (!d || !src || !src->bitmap || !lock || !unlock || !psize || psize->cx <= 0 || psize->cy <= 0) return 0;

    int rect[4] = { pptSrc ? pptSrc->x : 0, pptSrc ? pptSrc->y : 0, psize->cx, psize->cy };
    BitmapData data;
    if (lock(src->bitmap, rect, 1 /* ImageLockModeRead */, PixelFormat32bppARGB, &data) != 0) return 0;
    uint32_t *pixels = malloc((size_t)psize->cx * psize->cy * 4);
    unsigned constant = blend ? blend->SourceConstantAlpha : 255;
    for (int y = 0; y < psize->cy; y++)
        for (int x = 0; x < psize->cx; x++) {
            uint32_t p = ((uint32_t *)((char *)data.scan0 + (size_t)y * data.stride))[x];
            unsigned a = (p >> 24) * constant;
            unsigned r = ((p >> 16) & 0xFF) * a / 65025, g = ((p >> 8) & 0xFF) * a / 65025, b = (p & 0xFF) * a / 65025;
            pixels[y * psize->cx + x] = (r << 16) | (g << 8) | b;
        }
    unlock(src->bitmap, &data);

    Window w = (Window)hwnd, top = w, root, up, *children;
    unsigned int count;
    while (XQueryTree(d, top, &root, &up, &children, &count) && up != root) {
        if (children) XFree(children);
        top = up;
    }
    if (pptDst) XMoveResizeWindow(d, top, pptDst->x, pptDst->y, psize->cx, psize->cy);
    else XResizeWindow(d, top, psize->cx, psize->cy);
    if (top != w) XMoveResizeWindow(d, w, 0, 0, psize->cx, psize->cy);

    int screen = DefaultScreen(d);
    XImage *image = XCreateImage(d, DefaultVisual(d, screen), DefaultDepth(d, screen), ZPixmap, 0,
                                 (char *)pixels, psize->cx, psize->cy, 32, 0);
    GC gc = XCreateGC(d, w, 0, NULL);
    XPutImage(d, w, gc, image, 0, 0, 0, 0, psize->cx, psize->cy);
    XFreeGC(d, gc);
    XDestroyImage(image);   /* frees pixels */
    XFlush(d);
    return 1;
}

/* ---- winmm.dll ---- */

#define MMSYSERR_NOERROR 0
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_INVALPARAM 11
#define MIXERR_INVALLINE 1024
#define MIXERR_INVALCONTROL 1025
#define MIXERLINE_COMPONENTTYPE_DST_SPEAKERS 4
#define MIXERCONTROL_CONTROLTYPE_VOLUME 0x50030001
#define SPEAKERS_LINE 0xFFFF0000
#define VOLUME_CONTROL 1

/* Pointer-sized members (DWORD_PTR, the HWND union, handles) as on 64-bit Windows. */
typedef struct {
    int cbStruct, dwDestination, dwSource, dwLineID, fdwLine;
    intptr_t dwUser;
    int dwComponentType, cChannels, cConnections, cControls;
    char szShortName[16], szName[64];
    int dwType, dwDeviceID, wMid, wPid, vDriverVersion;
    char szPname[32];
} MIXERLINE;
typedef struct { int cbStruct, dwLineID, dwControl, cControls, cbmxctrl; void *pamxctrl; } MIXERLINECONTROLS;
typedef struct {
    int cbStruct, dwControlID, dwControlType, fdwControl, cMultipleItems;
    char szShortName[16], szName[64];
    int lMinimum, lMaximum, reserved[10];
} MIXERCONTROL;
typedef struct { int cbStruct, dwControlID, cChannels; intptr_t item; int cbDetails; int *paDetails; } MIXERCONTROLDETAILS;

static char mixer_device;   /* a mixer handle points at it */

int mixerOpen(void **mixer, int id, intptr_t callback, intptr_t instance, int flags)
{
    *mixer = &mixer_device;
    return id == 0 ? MMSYSERR_NOERROR : 2 /* MMSYSERR_BADDEVICEID */;
}

int mixerClose(void *mixer) { return mixer == &mixer_device ? MMSYSERR_NOERROR : MMSYSERR_INVALHANDLE; }

int mixerGetLineInfoA(void *mixer, MIXERLINE *line, int flags)
{
    if (mixer != &mixer_device) return MMSYSERR_INVALHANDLE;
    if (line->dwComponentType != MIXERLINE_COMPONENTTYPE_DST_SPEAKERS) return MIXERR_INVALLINE;
    line->dwLineID = (int)SPEAKERS_LINE;
    line->cChannels = 1;
    line->cControls = 1;
    strcpy(line->szShortName, "Speakers");
    strcpy(line->szName, "Speakers");
    strcpy(line->szPname, "Stand-in Mixer");
    return MMSYSERR_NOERROR;
}

int mixerGetLineControlsA(void *mixer, MIXERLINECONTROLS *controls, int flags)
{
    if (mixer != &mixer_device) return MMSYSERR_INVALHANDLE;
    if (controls->dwLineID != (int)SPEAKERS_LINE || controls->dwControl != MIXERCONTROL_CONTROLTYPE_VOLUME
        || controls->cbmxctrl < (int)sizeof(MIXERCONTROL))
        return MIXERR_INVALCONTROL;
    MIXERCONTROL *control = controls->pamxctrl;
    memset(control, 0, sizeof *control);
    control->cbStruct = sizeof *control;
    control->dwControlID = VOLUME_CONTROL;
    control->dwControlType = MIXERCONTROL_CONTROLTYPE_VOLUME;
    strcpy(control->szShortName, "Volume");
    strcpy(control->szName, "Master Volume");
    control->lMaximum = MIXER_MAX;
    return MMSYSERR_NOERROR;
}

int mixerGetControlDetailsA(void *mixer, MIXERCONTROLDETAILS *details, int flags)
{
    if (mixer != &mixer_device) return MMSYSERR_INVALHANDLE;
    if (details->cbStruct != sizeof *details) return MMSYSERR_INVALPARAM;
    if (details->dwControlID != VOLUME_CONTROL) return MIXERR_INVALCONTROL;
    *details->paDetails = *volume_level();
    return MMSYSERR_NOERROR;
}

int mixerSetControlDetails(void *mixer, MIXERCONTROLDETAILS *details, int flags)
{
    if (mixer != &mixer_device) return MMSYSERR_INVALHANDLE;
    if (details->cbStruct != sizeof *details) return MMSYSERR_INVALPARAM;
    if (details->dwControlID != VOLUME_CONTROL) return MIXERR_INVALCONTROL;
    int value = *details->paDetails;
    *volume_level() = value < 0 ? 0 : value > MIXER_MAX ? MIXER_MAX : value;
    return MMSYSERR_NOERROR;
}
