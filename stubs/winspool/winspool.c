/* Stand-in for the Windows print spooler (winspool.drv) on Linux/Mono: the raw
 * printing calls (OpenPrinterA .. ClosePrinter) write each document, byte for
 * byte, to $PRINT_SPOOL_DIR/<printer>/<n>.bin (default dir /tmp/lanrilin-spool,
 * n = next free number for that printer). The file appears under its final
 * name only at EndDocPrinter (it is written as .<n>.part first).
 * Mono maps it with <dllmap dll="winspool.drv" target="libwinspool.so"/>. */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef struct {
    char dir[PATH_MAX];  /* spool folder of this printer */
    int fd;              /* open document, -1 if none */
    long job;            /* number of the open document */
} printer;

typedef struct { const char *pDocName, *pOutputFile, *pDatatype; } DOC_INFO_1A;

static int mkdirs(const char *path)
{
    char tmp[PATH_MAX];
    snprintf(tmp, sizeof tmp, "%s", path);
    for (char *p = tmp + 1; *p; p++)
        if (*p == '/') {
            *p = 0;
            if (mkdir(tmp, 0777) && errno != EEXIST) return -1;
            *p = '/';
        }
    return (mkdir(tmp, 0777) && errno != EEXIST) ? -1 : 0;
}

int OpenPrinterA(const char *name, void **handle, void *defaults)
{
    (void)defaults;
    if (handle) *handle = NULL;
    if (!handle || !name || !*name) return 0;
    const char *base = getenv("PRINT_SPOOL_DIR");
    if (!base || !*base) base = "/tmp/lanrilin-spool";
    printer *p = calloc(1, sizeof *p);
    if (!p) return 0;
    int n = snprintf(p->dir, sizeof p->dir, "%s/", base);
    for (const char *s = name; *s && n < (int)sizeof p->dir - 1; s++)
        p->dir[n++] = (*s == '/') ? '_' : *s;      /* one folder per printer */
    p->dir[n] = 0;
    if (!strcmp(name, ".") || !strcmp(name, "..")) strcat(p->dir, "_");
    if (mkdirs(p->dir)) { free(p); return 0; }
    p->fd = -1;
    *handle = p;
    return 1;
}

static void part_name(printer *p, long job, char *buf, size_t len)
{
    snprintf(buf, len, "%s/.%ld.part", p->dir, job);
}

/* Returns the job number (non-zero) like Win32, 0 on failure. */
int StartDocPrinterA(void *h, int level, const DOC_INFO_1A *di)
{
    printer *p = h;
    (void)di;  /* pOutputFile is ignored: documents always go to the spool dir */
    if (!p || p->fd >= 0 || (level != 1 && level != 3)) return 0;
    long max = 0;
    DIR *d = opendir(p->dir);
    if (!d) return 0;
    for (struct dirent *e; (e = readdir(d));) {
        const char *s = e->d_name + (e->d_name[0] == '.');
        char *end;
        long v = strtol(s, &end, 10);
        if (end != s && (!strcmp(end, ".bin") || !strcmp(end, ".part")) && v > max) max = v;
    }
    closedir(d);
    char part[PATH_MAX + 32], done[PATH_MAX + 32];
    for (long job = max + 1; job < max + 1000; job++) {
        snprintf(done, sizeof done, "%s/%ld.bin", p->dir, job);
        part_name(p, job, part, sizeof part);
        if (access(done, F_OK) == 0) continue;
        int fd = open(part, O_WRONLY | O_CREAT | O_EXCL | O_CLOEXEC, 0666);
        if (fd >= 0) { p->fd = fd; p->job = job; return (int)job; }
        if (errno != EEXIST) return 0;
    }
    return 0;
}

int StartPagePrinter(void *h) { return h && ((printer *)h)->fd >= 0; }
int EndPagePrinter(void *h) { return h && ((printer *)h)->fd >= 0; }

int WritePrinter(void *h, const void *buf, int count, int *written)
{
    printer *p = h;
    if (written) *written = 0;
    if (!p || p->fd < 0 || count < 0 || (count && !buf)) return 0;
    int done = 0;
    while (done < count) {
        ssize_t r = write(p->fd, (const char *)buf + done, count - done);
        if (r < 0) { if (errno == EINTR) continue; break; }
        done += (int)r;
    }
    if (written) *written = done;
    return done == count;
}

int EndDocPrinter(void *h)
{
    printer *p = h;
    if (!p || p->fd < 0) return 0;
    char part[PATH_MAX + 32], done[PATH_MAX + 32];
    part_name(p, p->job, part, sizeof part);
    snprintf(done, sizeof done, "%s/%ld.bin", p->dir, p->job);
    int ok = close(p->fd) == 0;
    p->fd = -1;
    return rename(part, done) == 0 && ok;
}

int ClosePrinter(void *h)
{
    printer *p = h;
    if (!p) return 0;
    if (p->fd >= 0) EndDocPrinter(p);
    free(p);
    return 1;
}
