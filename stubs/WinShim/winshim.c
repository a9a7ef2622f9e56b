/* Stand-in for the Windows system libraries the print assistant calls through P/Invoke (user32, winspool, shell32),
 * which Linux lacks; App.config maps them to this library with dllmap.
 *   user32    GetDesktopWindow: a fixed non-null handle for the desktop.
 *   winspool  OpenPrinterA .. ClosePrinter: a RAW document is collected in memory and, at EndDocPrinter, handed
 *             unchanged to CUPS with `lp -d <printer> -o raw`; OpenPrinterA fails for a printer CUPS does not know.
 *   shell32   ShellExecute: starts <folder>/<file> directly (no shell), in that folder, detached from the caller and
 *             inheriting none of its handles (such as its listening sockets), as on Windows;
 *             more than 32 when it started, 2 when the file cannot be started. A Windows path's '\' is read as '/'. */
#define _GNU_SOURCE
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <fcntl.h>
#include <sys/wait.h>

void *GetDesktopWindow(void) { return (void *)(intptr_t)1; }

typedef struct { char *name; char *title; char *data; size_t size; } printer_t;
typedef struct { const char *docName; const char *outputFile; const char *dataType; } docinfo_t;

/* Runs a program with the given standard input (data may be NULL) and its output discarded; 1 when it exits with 0. */
static int run(char *const argv[], const char *data, size_t size)
{
    int in[2];
    if (pipe(in) != 0) return 0;
    pid_t pid = fork();
    if (pid == 0) {
        int null = open("/dev/null", O_WRONLY);
        dup2(in[0], 0); dup2(null, 1); dup2(null, 2);
        close(in[1]);
        execvp(argv[0], argv);
        _exit(127);
    }
    close(in[0]);
    for (size_t done = 0; pid > 0 && data && done < size; ) {
        ssize_t n = write(in[1], data + done, size - done);
        if (n <= 0) break;
        done += (size_t)n;
    }
    close(in[1]);
    int status = 0;
    return pid > 0 && waitpid(pid, &status, 0) == pid && WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

int OpenPrinterA(const char *name, void **handle, void *defaults)
{
    (void)defaults;
    char *argv[] = { "lpstat", "-p", (char *)name, 0 };
    *handle = 0;
    if (!name || !run(argv, 0, 0)) return 0;
    printer_t *p = calloc(1, sizeof(printer_t));
    p->name = strdup(name);
    *handle = p;
    return 1;
}

int StartDocPrinterA(void *handle, int level, docinfo_t *info)
{
    printer_t *p = handle;
    (void)level;
    if (!p) return 0;
    free(p->title);
    p->title = strdup(info && info->docName ? info->docName : "document");
    p->size = 0;
    return 1;
}

int StartPagePrinter(void *handle) { return handle != 0; }

int WritePrinter(void *handle, const void *bytes, int count, int *written)
{
    printer_t *p = handle;
    *written = 0;
    if (!p || count < 0) return 0;
    char *grown = realloc(p->data, p->size + (size_t)count);
    if (!grown) return 0;
    memcpy(grown + p->size, bytes, (size_t)count);
    p->data = grown;
    p->size += (size_t)count;
    *written = count;
    return 1;
}

int EndPagePrinter(void *handle) { return handle != 0; }

int EndDocPrinter(void *handle)
{
    printer_t *p = handle;
    if (!p) return 0;
    char *argv[] = { "lp", "-d", p->name, "-o", "raw", "-t", p->title ? p->title : "document", 0 };
    int ok = run(argv, p->data, p->size);
    p->size = 0;
    return ok;
}

int ClosePrinter(void *handle)
{
    printer_t *p = handle;
    if (!p) return 0;
    free(p->name); free(p->title); free(p->data); free(p);
    return 1;
}

static char *unix_path(const char *folder, const char *file)
{
    size_t size = (folder ? strlen(folder) : 0) + strlen(file) + 2;
    char *path = malloc(size);
    if (!folder || !folder[0] || file[0] == '/' || file[0] == '\\') snprintf(path, size, "%s", file);
    else snprintf(path, size, "%s/%s", folder, file);
    for (char *c = path; *c; c++) if (*c == '\\') *c = '/';
    return path;
}

intptr_t ShellExecute(void *hwnd, const char *operation, const char *file, const char *parameters, const char *folder, int show)
{
    (void)hwnd; (void)operation; (void)show;
    if (!file) return 2;
    char *dir = folder && folder[0] ? unix_path(0, folder) : 0, *path = unix_path(dir, file);
    char *argv[] = { path, parameters && parameters[0] ? (char *)parameters : 0, 0 };
    int report[2], started = 0;
    if (pipe2(report, O_CLOEXEC) == 0) {
        pid_t child = fork();
        if (child == 0) {
            /* the started program is the grandchild, so no zombie is left to the caller */
            if (fork() == 0) {
                setsid();
                if (close_range(3, ~0U, CLOSE_RANGE_CLOEXEC) != 0)
                    for (long fd = 3, max = sysconf(_SC_OPEN_MAX); fd < max; fd++) fcntl((int)fd, F_SETFD, FD_CLOEXEC);
                if (!dir || chdir(dir) == 0) execv(path, argv);
                int e = errno;
                if (write(report[1], &e, sizeof e)) {}
                _exit(127);
            }
            _exit(0);
        }
        close(report[1]);
        int e;
        started = child > 0 && waitpid(child, 0, 0) == child && read(report[0], &e, sizeof e) == 0;
        close(report[0]);
    }
    free(path); free(dir);
    return started ? 42 : 2;
}
