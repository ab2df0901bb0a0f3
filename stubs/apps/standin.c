/*
 * Stand-in for the programs the plug-ins drive through window messages, which these machines
 * lack: `standin NAME` opens NAME's windows on the display, with the window classes and titles
 * the plug-ins look for, and shows every message it receives, with its meaning, in its window
 * and on standard output. SendMessageA (stubs/win32) reaches it through a Unix socket named in
 * a property of its top-level window (standin_protocol.h). The Winamp one keeps its play state
 * from play, pause and stop, and answers WM_USER 104 (is it playing) with it. WM_SYSCOMMAND
 * CLOSE closes it; otherwise it runs until it is ended.
 */
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include "../win32/standin_protocol.h"

static const struct program {
    const char *name, *klass, *title, *children[2];
} programs[] = {
    { "iexplore", "IEFrame", "Internet Explorer", { "Shell DocObject View", "Internet Explorer_Server" } },
    { "itunes", "iTunes", "iTunes", { 0 } },
    { "powerdvd", "PowerDVD", "CyberLink PowerDVD", { 0 } },
    { "winamp", "Winamp v1.x", "Winamp", { 0 } },
    { "windvd", "WinDVDClass", "WinDVD", { 0 } },
    { "wmplayer", "WMPlayerApp", "Windows Media Player", { 0 } },
};

#define WM_USER 0x0400
#define WM_COMMAND 0x0111
#define WM_SYSCOMMAND 0x0112
#define WM_HSCROLL 0x0114
#define WM_VSCROLL 0x0115
#define WM_APPCOMMAND 0x0319
#define SC_CLOSE 0xF060
#define WINAMP_PLAY 40045
#define WINAMP_PAUSE 40046
#define WINAMP_STOP 40047
#define WINAMP_ISPLAYING 104

static const char *appcommand(int command)
{
    switch (command) {
    case 1: return "BROWSER_BACKWARD";
    case 2: return "BROWSER_FORWARD";
    case 7: return "BROWSER_HOME";
    case 9: return "VOLUME_DOWN";
    case 10: return "VOLUME_UP";
    case 11: return "MEDIA_NEXTTRACK";
    case 12: return "MEDIA_PREVIOUSTRACK";
    case 14: return "MEDIA_PLAY_PAUSE";
    case 46: return "MEDIA_PLAY";
    case 47: return "MEDIA_PAUSE";
    case 49: return "MEDIA_FAST_FORWARD";
    case 50: return "MEDIA_REWIND";
    }
    return NULL;
}

static const char *syscommand(long command)
{
    switch (command) {
    case 0xF020: return "MINIMIZE";
    case 0xF030: return "MAXIMIZE";
    case 0xF120: return "RESTORE";
    case SC_CLOSE: return "CLOSE";
    }
    return NULL;
}

static const char *scrollcode(long code)
{
    static const char *names[] = { "SB_LINEUP", "SB_LINEDOWN", "SB_PAGEUP", "SB_PAGEDOWN", "SB_THUMBPOSITION",
                                   "SB_THUMBTRACK", "SB_TOP", "SB_BOTTOM", "SB_ENDSCROLL" };
    return code >= 0 && code <= 8 ? names[code] : NULL;
}

/* What the message means, as "WM_APPCOMMAND MEDIA_NEXTTRACK". */
static void describe(const struct standin_message *m, char *text, size_t size)
{
    const char *name = NULL;
    switch (m->msg) {
    case WM_APPCOMMAND:
        name = appcommand((int)((m->lparam >> 16) & 0x0FFF));
        if (name) snprintf(text, size, "WM_APPCOMMAND %s", name);
        else snprintf(text, size, "WM_APPCOMMAND %ld", (long)((m->lparam >> 16) & 0x0FFF));
        return;
    case WM_COMMAND:
        snprintf(text, size, "WM_COMMAND %ld", (long)m->wparam);
        return;
    case WM_USER:
        snprintf(text, size, "WM_USER %ld %ld", (long)m->wparam, (long)m->lparam);
        return;
    case WM_SYSCOMMAND:
        name = syscommand((long)m->wparam);
        if (name) snprintf(text, size, "WM_SYSCOMMAND %s", name);
        else snprintf(text, size, "WM_SYSCOMMAND %ld", (long)m->wparam);
        return;
    case WM_VSCROLL:
    case WM_HSCROLL:
        name = scrollcode((long)m->wparam);
        snprintf(text, size, "%s %s", m->msg == WM_VSCROLL ? "WM_VSCROLL" : "WM_HSCROLL", name ? name : "?");
        return;
    }
    snprintf(text, size, "message 0x%lx %ld %ld", (long)m->msg, (long)m->wparam, (long)m->lparam);
}

#define LINES 18
static char lines[LINES][160];
static int line_count;

static void draw(Display *d, Window w)
{
    GC gc = DefaultGC(d, DefaultScreen(d));
    XClearWindow(d, w);
    for (int i = 0; i < line_count; i++)
        XDrawString(d, w, gc, 8, 16 + 15 * i, lines[i], (int)strlen(lines[i]));
    XFlush(d);
}

static void add_line(const char *text)
{
    if (line_count == LINES) {
        memmove(lines[0], lines[1], sizeof lines[0] * (LINES - 1));
        line_count--;
    }
    snprintf(lines[line_count++], sizeof lines[0], "%s", text);
}

static char socket_path[108];
static void remove_socket(void) { unlink(socket_path); }
static void on_signal(int sig) { exit(0); }

int main(int argc, char **argv)
{
    const struct program *p = NULL;
    for (size_t i = 0; argc > 1 && i < sizeof programs / sizeof programs[0]; i++)
        if (strcmp(argv[1], programs[i].name) == 0) p = &programs[i];
    if (!p) {
        fprintf(stderr, "usage: standin iexplore|itunes|powerdvd|winamp|windvd|wmplayer\n");
        return 2;
    }
    Display *d = XOpenDisplay(NULL);
    if (!d) {
        fprintf(stderr, "standin: no display\n");
        return 1;
    }
    int screen = DefaultScreen(d);
    unsigned long white = WhitePixel(d, screen), black = BlackPixel(d, screen);

    /* The top-level window, then each child inside the one before: messages show in the last. */
    Window windows[3];
    int count = 0;
    windows[count++] = XCreateSimpleWindow(d, RootWindow(d, screen), 40, 40, 420, 300, 1, black, white);
    for (int i = 0; i < 2 && p->children[i]; i++, count++)
        windows[count] = XCreateSimpleWindow(d, windows[count - 1], 0, 0, 420, 300, 0, black, white);
    for (int i = 0; i < count; i++) {
        XClassHint hint = { (char *)p->name, (char *)(i == 0 ? p->klass : p->children[i - 1]) };
        XSetClassHint(d, windows[i], &hint);
        XMapWindow(d, windows[i]);
    }
    XStoreName(d, windows[0], p->title);
    Window shown = windows[count - 1];
    XSelectInput(d, shown, ExposureMask);

    snprintf(socket_path, sizeof socket_path, "/tmp/airclick-standin-%s-%d.sock", p->name, (int)getpid());
    int listener = socket(AF_UNIX, SOCK_STREAM, 0);
    struct sockaddr_un address = { .sun_family = AF_UNIX };
    strcpy(address.sun_path, socket_path);
    unlink(socket_path);
    if (listener < 0 || bind(listener, (struct sockaddr *)&address, sizeof address) != 0 || listen(listener, 8) != 0) {
        perror("standin: socket");
        return 1;
    }
    atexit(remove_socket);
    signal(SIGTERM, on_signal);
    signal(SIGINT, on_signal);
    XChangeProperty(d, windows[0], XInternAtom(d, STANDIN_SOCKET_PROPERTY, False), XA_STRING, 8,
                    PropModeReplace, (unsigned char *)socket_path, (int)strlen(socket_path));
    XSync(d, False);
    printf("%s: open\n", p->title);
    fflush(stdout);

    int playing = 0;
    for (;;) {
        while (XPending(d)) {
            XEvent e;
            XNextEvent(d, &e);
            if (e.type == Expose && e.xexpose.count == 0) draw(d, shown);
        }
        struct pollfd fds[2] = { { ConnectionNumber(d), POLLIN, 0 }, { listener, POLLIN, 0 } };
        if (poll(fds, 2, -1) < 0) continue;
        if (!(fds[1].revents & POLLIN)) continue;
        int client = accept(listener, NULL, NULL);
        struct standin_message m;
        if (client < 0) continue;
        if (read(client, &m, sizeof m) != sizeof m) {
            close(client);
            continue;
        }
        char meaning[120], text[160], *klass = NULL;
        XClassHint hint;
        if (XGetClassHint(d, (Window)m.hwnd, &hint)) {
            klass = hint.res_class;
            XFree(hint.res_name);
        }
        describe(&m, meaning, sizeof meaning);
        snprintf(text, sizeof text, "%s: %s", klass ? klass : p->klass, meaning);
        if (klass) XFree(klass);

        int64_t answer = 0;
        if (m.msg == WM_COMMAND && m.wparam == WINAMP_PLAY) playing = 1;
        if (m.msg == WM_COMMAND && (m.wparam == WINAMP_PAUSE || m.wparam == WINAMP_STOP)) playing = 0;
        if (m.msg == WM_USER && m.lparam == WINAMP_ISPLAYING && strcmp(p->name, "winamp") == 0) answer = playing;

        printf("%s\n", text);
        fflush(stdout);
        add_line(text);
        draw(d, shown);
        if (write(client, &answer, sizeof answer) != sizeof answer) perror("standin: answer");
        close(client);
        if (m.msg == WM_SYSCOMMAND && m.wparam == SC_CLOSE) {
            XDestroyWindow(d, windows[0]);
            XCloseDisplay(d);
            printf("%s: closed\n", p->title);
            return 0;
        }
    }
}
