/*
 * Stand-in for the two Windows user32.dll functions the add-in calls to put
 * progress text into Revit's status bar (PropSOLMEREN.SetStatusText,
 * 001_CalroVik/src/PropSOLMEREN.cs; unused copies in SetSOLMERENMain.cs and
 * DeleteWBS.cs).  Mono loads it as libuser32.so from the
 * plug-in's folder for [DllImport("user32.dll")].
 *
 *   FindWindowEx(hwndParent, hwndChildAfter, lpszClass, lpszWindow)
 *       -> a non-null handle for Revit's status bar ("msctls_statusbar32"),
 *          NULL for any other class (there is no other window here).
 *   SetWindowText(hWnd, text)
 *       -> prints "[status] <text>" to stdout and returns 1 for the status-bar
 *          handle; 0 (failure, as Windows does for a bad handle) otherwise.
 *
 * Marshalling under Mono on Linux: SetWindowText is declared CharSet.Auto and
 * FindWindowEx with the default CharSet (Ansi); both therefore arrive as
 * UTF-8 char*.  The exact entry-point names are exported, which Mono tries
 * before any A/W-suffixed name.
 *
 * Build: gcc -shared -fPIC -O2 -o libuser32.so user32.c
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define STATUS_BAR_CLASS "msctls_statusbar32"

/* The one window handle this stand-in hands out. */
static char status_bar_window;
#define STATUS_BAR_HWND ((void *)&status_bar_window)

void *FindWindowEx(void *hwndParent, void *hwndChildAfter,
                   const char *lpszClass, const char *lpszWindow)
{
    (void)hwndParent;
    (void)lpszWindow;
    if (lpszClass == NULL || strcmp(lpszClass, STATUS_BAR_CLASS) != 0)
        return NULL;
    /* Only one status bar: a search continuing after it finds nothing. */
    if (hwndChildAfter != NULL)
        return NULL;
    return STATUS_BAR_HWND;
}

int SetWindowText(void *hWnd, const char *lpString)
{
    if (hWnd != STATUS_BAR_HWND)
        return 0;
    fputs("[status] ", stdout);
    if (lpString != NULL)
        fputs(lpString, stdout);
    fputc('\n', stdout);
    /* Mono's Console writes to fd 1 itself; flush so the lines keep order. */
    fflush(stdout);
    return 1;
}
