/* Stand-in for the desktop's URL handling under Mono: Mono 6.8 on Linux never runs its xdg-open fallback for
 * Process.Start("<scheme>://...") (the handler branch in w32process-unix.c exits before process_create), so this
 * LD_PRELOAD shim makes Mono's first attempt (the URL taken as a program "<dir>/<url>") run the browser instead:
 * $MONO_URL_OPENER, else "xdg-open" on PATH (stubs/bin/xdg-open), with the URL as $1. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

/* Return pointer to "<scheme>://..." inside a path like "/some/dir/<scheme>://...", else NULL. */
static const char *url_in_path(const char *p)
{
    if (!p) return NULL;
    const char *s = strstr(p, "://");
    if (!s) return NULL;
    const char *b = s;
    while (b > p && b[-1] != '/') b--;
    if (b == s || b == p) return NULL;          /* need "/<scheme>://" after some dir */
    for (const char *c = b; c < s; c++) {
        char ch = *c;
        if (!((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') ||
              (c > b && ((ch >= '0' && ch <= '9') || ch == '+' || ch == '-' || ch == '.'))))
            return NULL;
    }
    return b;
}

int access(const char *path, int mode)
{
    static int (*real)(const char *, int);
    if (url_in_path(path)) return 0;
    if (!real) real = (int (*)(const char *, int))dlsym(RTLD_NEXT, "access");
    return real(path, mode);
}

int stat(const char *path, struct stat *buf)
{
    static int (*real)(const char *, struct stat *);
    if (url_in_path(path)) {
        memset(buf, 0, sizeof *buf);
        buf->st_mode = S_IFREG | 0755;
        buf->st_nlink = 1;
        return 0;
    }
    if (!real) real = (int (*)(const char *, struct stat *))dlsym(RTLD_NEXT, "stat");
    return real(path, buf);
}

int execve(const char *path, char *const argv[], char *const envp[])
{
    static int (*real)(const char *, char *const[], char *const[]);
    const char *url = url_in_path(path);
    if (url) {
        const char *opener = getenv("MONO_URL_OPENER");
        if (!opener || !*opener) opener = "xdg-open";
        char *const nargv[] = { (char *)opener, (char *)url, NULL };
        return execvpe(opener, nargv, envp);   /* glibc-internal exec, no recursion */
    }
    if (!real) real = (int (*)(const char *, char *const[], char *const[]))dlsym(RTLD_NEXT, "execve");
    return real(path, argv, envp);
}
