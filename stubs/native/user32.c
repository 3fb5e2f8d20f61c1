/* Stand-in for Windows' user32.dll (window handles, last input), built as libuser32.so for Mono. */
#include <stdint.h>
#include <time.h>

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { uint32_t cbSize; uint32_t dwTime; } LASTINPUTINFO;

/* No other program's window is in front: the foreground window is none. */
void *GetForegroundWindow(void) { return 0; }
void *GetDesktopWindow(void) { return (void *)1; }
void *GetShellWindow(void) { return (void *)2; }

int GetWindowRect(void *hwnd, RECT *rc)
{
    rc->left = rc->top = rc->right = rc->bottom = 0;
    return hwnd != 0;
}

/* The last input is now, on the same millisecond clock as Mono's Environment.TickCount. */
int GetLastInputInfo(LASTINPUTINFO *info)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    info->dwTime = (uint32_t)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
    return 1;
}
