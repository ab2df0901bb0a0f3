/*
 * Stand-in for the Windows DLLs that AirClick calls (user32, setupapi, hid, kernel32),
 * so that the program runs under Mono on Linux. Mono finds it as libuser32.so,
 * libsetupapi.so and libhid.so on LD_LIBRARY_PATH, and as libwin32.so for kernel32.dll
 * through the dllmap in AirClick.exe.config.
 *
 * The stand-in remote: one HID device, present only when these are all set:
 *   AIRCLICK_REMOTE_FIFO           a FIFO whose bytes are the remote's input reports
 *   AIRCLICK_REMOTE_VID, _PID      vendor and product id it reports (hex)
 *   AIRCLICK_REMOTE_VERSION        its version number (hex)
 *   AIRCLICK_REMOTE_REPORT_LENGTH  its input report length in bytes
 * Its path holds vid_XXXX&pid_YYYY; CreateFileA on that path opens the FIFO read/write
 * through Mono's own IO layer (System.IO.File.Open), so reads wait for bytes.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/extensions/XTest.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>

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

static int remote_number(const char *name, int base)
{
    const char *v = getenv(name);
    return v && *v ? (int)strtol(v, NULL, base) : -1;
}

static int remote_present(void)
{
    const char *fifo = getenv("AIRCLICK_REMOTE_FIFO");
    return fifo && *fifo && remote_number("AIRCLICK_REMOTE_VID", 16) >= 0
        && remote_number("AIRCLICK_REMOTE_PID", 16) >= 0
        && remote_number("AIRCLICK_REMOTE_VERSION", 16) >= 0
        && remote_number("AIRCLICK_REMOTE_REPORT_LENGTH", 10) > 0;
}

static void remote_path(char *buf, size_t size)
{
    snprintf(buf, size, "\\\\?\\hid#vid_%04x&pid_%04x#stand-in#{4d1e55b2-f16f-11cf-88cb-001111000030}",
             remote_number("AIRCLICK_REMOTE_VID", 16), remote_number("AIRCLICK_REMOTE_PID", 16));
}

/* ---- hid.dll ---- */

void HidD_GetHidGuid(GUID *guid) { *guid = HidGuid; }

/* The device's handles, opened by CreateFileA: the Mono handle and the FileStream holding it. */
#define MAX_OPEN 8
static struct { intptr_t handle; uint32_t gchandle; } opened[MAX_OPEN];

static int is_remote_handle(intptr_t h)
{
    for (int i = 0; i < MAX_OPEN; i++)
        if (opened[i].gchandle && opened[i].handle == h) return 1;
    return 0;
}

BOOL HidD_GetAttributes(intptr_t device, HIDD_ATTRIBUTES *attributes)
{
    if (!is_remote_handle(device)) return 0;
    attributes->VendorID = (uint16_t)remote_number("AIRCLICK_REMOTE_VID", 16);
    attributes->ProductID = (uint16_t)remote_number("AIRCLICK_REMOTE_PID", 16);
    attributes->VersionNumber = (uint16_t)remote_number("AIRCLICK_REMOTE_VERSION", 16);
    return 1;
}

/* The preparsed data is the report length, read when the device was opened. */
BOOL HidD_GetPreparsedData(intptr_t device, int **preparsed)
{
    if (!is_remote_handle(device)) return 0;
    *preparsed = malloc(sizeof(int));
    **preparsed = remote_number("AIRCLICK_REMOTE_REPORT_LENGTH", 10);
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

void *SetupDiGetClassDevsA(GUID *guid, const char *enumerator, void *parent, int flags)
{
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
    for (int i = 0; i < MAX_OPEN; i++)
        if (!opened[i].gchandle) {
            opened[i].handle = handle;
            opened[i].gchandle = mono_gchandle_new(fs, 0);
            return handle;
        }
    return INVALID_HANDLE_VALUE;
}

BOOL CloseHandle(intptr_t h)
{
    for (int i = 0; i < MAX_OPEN; i++)
        if (opened[i].gchandle && opened[i].handle == h) {
            MonoObject *fs = mono_gchandle_get_target(opened[i].gchandle);
            invoke(mono_class_from_name(mono_get_corlib(), "System.IO", "Stream"), "Dispose", 0, fs, NULL);
            mono_gchandle_free(opened[i].gchandle);
            opened[i].gchandle = 0;
            return 1;
        }
    return 0;
}

/* ---- user32.dll ---- */

static Display *display(void)
{
    static Display *d;
    if (!d) d = XOpenDisplay(NULL);
    return d;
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
