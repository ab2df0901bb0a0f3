/*
 * How SendMessageA in win32.c reaches a stand-in program (stubs/apps): the program puts the
 * path of its Unix socket in the STRING property _AIRCLICK_STANDIN_SOCKET of its top-level
 * window; a message is one struct standin_message written to that socket, answered by one
 * int64_t result.
 */
#include <stdint.h>

#define STANDIN_SOCKET_PROPERTY "_AIRCLICK_STANDIN_SOCKET"

struct standin_message {
    int64_t hwnd, msg, wparam, lparam;
};
