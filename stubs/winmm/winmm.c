/* Stand-in for the Windows sound device (winmm.dll waveOut* calls, as used by
 * NAudio's WaveOut) on Linux/Mono: every opened device appends the PCM it plays
 * to $SOUND_OUT_DIR/<n>.wav (default dir /tmp/lanrilin-sound, n = next free
 * number), in the format handed to waveOutOpen. The RIFF sizes are patched
 * after every buffer, so the file is a valid WAV at any time. Buffers are
 * "played" in order by a worker thread that calls the CALLBACK_FUNCTION with
 * WOM_DONE, as fast as it can.
 * The worker runs only while there is something to play (Mono waits at exit
 * for native threads that have called into managed code). Only function
 * callbacks (or none) are supported; waveOutSetVolume is stored, not applied.
 * Mono maps it with <dllmap dll="winmm.dll" target="libwinmm.so"/>. */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

enum { NOERROR = 0, BADDEVICEID = 2, INVALHANDLE = 5, NOMEM = 7, NOTSUPPORTED = 8,
       INVALPARAM = 11, BADFORMAT = 32, STILLPLAYING = 33, UNPREPARED = 34 };
enum { WOM_OPEN = 0x3BB, WOM_CLOSE = 0x3BC, WOM_DONE = 0x3BD };
enum { WHDR_DONE = 1, WHDR_PREPARED = 2, WHDR_INQUEUE = 0x10 };
#define CALLBACK_TYPEMASK 0x70000u
#define CALLBACK_NULL 0u
#define CALLBACK_FUNCTION 0x30000u
#define WAVE_FORMAT_QUERY 1u
#define IDLE_EXIT 0.2   /* seconds a worker with nothing to play stays around */

#pragma pack(push, 1)
typedef struct {
    uint16_t wFormatTag, nChannels;
    uint32_t nSamplesPerSec, nAvgBytesPerSec;
    uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct wavehdr {
    char *lpData;
    uint32_t dwBufferLength, dwBytesRecorded;
    uintptr_t dwUser;
    uint32_t dwFlags, dwLoops;
    struct wavehdr *lpNext;
    uintptr_t reserved;
} WAVEHDR;

typedef struct { uint32_t wType, value, pad; } MMTIME;  /* only the DWORD arms */

typedef void (*waveproc)(void *hwo, unsigned msg, uintptr_t inst, uintptr_t p1, uintptr_t p2);

typedef struct qnode { WAVEHDR *hdr; struct qnode *next; } qnode;

typedef struct {
    FILE *f;
    long riff_len_at, data_len_at;  /* offsets of the sizes to patch */
    uint32_t data_bytes;
    WAVEFORMATEX fmt;
    waveproc cb;
    uintptr_t inst;
    qnode *head, *tail;
    int paused, closing;
    int running;                     /* a worker thread exists */
    int in_callback;                 /* the worker is in a WOM_DONE callback */
    int orphan;                      /* closed: the worker frees the device */
    pthread_t thread;
    uint64_t played;                 /* bytes since open/reset */
    uint32_t volume;
    pthread_cond_t cond;
} device;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;  /* guards all devices */

static void put32(FILE *f, uint32_t v)
{
    unsigned char b[4] = { v, v >> 8, v >> 16, v >> 24 };
    fwrite(b, 1, 4, f);
}

static void patch_sizes(device *d)
{
    long end = ftell(d->f);
    fseek(d->f, d->riff_len_at, SEEK_SET);
    put32(d->f, (uint32_t)(d->data_len_at + 4 + d->data_bytes - 8));
    fseek(d->f, d->data_len_at, SEEK_SET);
    put32(d->f, d->data_bytes);
    fseek(d->f, end, SEEK_SET);
    fflush(d->f);
}

static FILE *next_file(void)
{
    const char *dir = getenv("SOUND_OUT_DIR");
    if (!dir || !*dir) dir = "/tmp/lanrilin-sound";
    char path[PATH_MAX];
    snprintf(path, sizeof path, "%s", dir);
    for (char *p = path + 1;; p++)  /* mkdir -p */
        if (*p == '/' || !*p) {
            char c = *p;
            *p = 0;
            mkdir(path, 0777);
            if (!(*p = c)) break;
        }
    long max = 0;
    DIR *dd = opendir(dir);
    if (!dd) return NULL;
    for (struct dirent *e; (e = readdir(dd));) {
        char *end;
        long v = strtol(e->d_name, &end, 10);
        if (end != e->d_name && !strcmp(end, ".wav") && v > max) max = v;
    }
    closedir(dd);
    for (long n = max + 1; n < max + 1000; n++) {
        snprintf(path, sizeof path, "%s/%ld.wav", dir, n);
        int fd = open(path, O_RDWR | O_CREAT | O_EXCL | O_CLOEXEC, 0666);
        if (fd >= 0) return fdopen(fd, "w+b");
        if (errno != EEXIST) return NULL;
    }
    return NULL;
}

static struct timespec after(double seconds)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    long long ns = t.tv_nsec + (long long)(seconds * 1e9);
    t.tv_sec += ns / 1000000000;
    t.tv_nsec = ns % 1000000000;
    return t;
}

static void free_device(device *d)
{
    pthread_cond_destroy(&d->cond);
    free(d);
}

/* Plays the queue in order; the lock is dropped only around the callback. */
static void *worker(void *arg)
{
    device *d = arg;
    pthread_mutex_lock(&lock);
    struct timespec idle_until = after(IDLE_EXIT);
    while (!d->closing) {
        if (!d->head || d->paused) {
            if (pthread_cond_timedwait(&d->cond, &lock, &idle_until) && (!d->head || d->paused))
                break;  /* idle: end the thread, a later write starts another */
            continue;
        }
        qnode *n = d->head;
        if (!(d->head = n->next)) d->tail = NULL;
        WAVEHDR *h = n->hdr;
        free(n);
        if (d->f && h->dwBufferLength) {
            fwrite(h->lpData, 1, h->dwBufferLength, d->f);
            d->data_bytes += h->dwBufferLength;
            patch_sizes(d);
        }
        d->played += h->dwBufferLength;
        h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
        if (d->cb) {
            d->in_callback = 1;
            waveproc cb = d->cb;
            uintptr_t inst = d->inst;
            pthread_mutex_unlock(&lock);
            cb(d, WOM_DONE, inst, (uintptr_t)h, 0);
            pthread_mutex_lock(&lock);
            d->in_callback = 0;
            pthread_cond_broadcast(&d->cond);
        }
        idle_until = after(IDLE_EXIT);
    }
    d->running = 0;
    int free_it = d->orphan;
    pthread_cond_broadcast(&d->cond);
    pthread_mutex_unlock(&lock);
    if (free_it) free_device(d);
    return NULL;
}

/* Starts a worker if there is something to play (caller holds the lock). */
static void wake_worker(device *d)
{
    if (d->running) {
        pthread_cond_broadcast(&d->cond);
    } else if (d->head && !d->paused && !d->closing) {
        pthread_attr_t a;
        pthread_attr_init(&a);
        pthread_attr_setdetachstate(&a, PTHREAD_CREATE_DETACHED);
        d->running = pthread_create(&d->thread, &a, worker, d) == 0;
        pthread_attr_destroy(&a);
    }
}

/* Waits (caller holds the lock) while the worker is in a callback, or at all
 * if `until_gone`; not when called from that callback, and for at most
 * `seconds`, as the callback may wait for a lock the caller holds. */
static void wait_worker(device *d, int until_gone, double seconds)
{
    if (d->running && pthread_equal(pthread_self(), d->thread)) return;
    struct timespec until = after(seconds);
    while ((until_gone ? d->running : d->in_callback) &&
           pthread_cond_timedwait(&d->cond, &lock, &until) == 0) {}
}

unsigned waveOutGetNumDevs(void) { return 1; }

unsigned waveOutOpen(void **phwo, uintptr_t dev_id, const WAVEFORMATEX *fmt,
                     uintptr_t callback, uintptr_t inst, uint32_t flags)
{
    if ((uint32_t)dev_id != 0 && (uint32_t)dev_id != 0xFFFFFFFFu) return BADDEVICEID;
    if (!fmt) return INVALPARAM;
    uint32_t type = flags & CALLBACK_TYPEMASK;
    if (type != CALLBACK_FUNCTION && type != CALLBACK_NULL) return NOTSUPPORTED;
    unsigned tag = fmt->wFormatTag, bits = fmt->wBitsPerSample;
    if (!fmt->nChannels || !fmt->nSamplesPerSec || !fmt->nBlockAlign || !bits ||
        !(tag == 1 || tag == 3 || tag == 0xFFFE) || (tag == 3 && bits != 32 && bits != 64))
        return BADFORMAT;
    if (flags & WAVE_FORMAT_QUERY) return NOERROR;
    if (!phwo) return INVALPARAM;

    device *d = calloc(1, sizeof *d);
    if (!d) return NOMEM;
    d->fmt = *fmt;
    d->cb = type == CALLBACK_FUNCTION ? (waveproc)callback : NULL;
    d->inst = inst;
    d->volume = 0xFFFFFFFFu;
    if (!(d->f = next_file())) { free(d); return NOMEM; }
    pthread_cond_init(&d->cond, NULL);

    /* RIFF header: PCM gets the 16-byte fmt chunk, other tags 18 + cbSize. */
    uint32_t fmt_len = tag == 1 ? 16 : 18 + fmt->cbSize;
    fwrite("RIFF", 1, 4, d->f);
    d->riff_len_at = 4;
    put32(d->f, 0);
    fwrite("WAVEfmt ", 1, 8, d->f);
    put32(d->f, fmt_len);
    fwrite(fmt, 1, fmt_len, d->f);  /* the extra bytes follow the struct */
    if (fmt_len & 1) fputc(0, d->f);
    fwrite("data", 1, 4, d->f);
    d->data_len_at = ftell(d->f);
    put32(d->f, 0);
    patch_sizes(d);

    *phwo = d;
    if (d->cb) d->cb(d, WOM_OPEN, inst, 0, 0);
    return NOERROR;
}

unsigned waveOutPrepareHeader(void *hwo, WAVEHDR *h, unsigned size)
{
    if (!hwo) return INVALHANDLE;
    if (!h || size < sizeof *h || !h->lpData) return INVALPARAM;
    h->dwFlags |= WHDR_PREPARED;
    return NOERROR;
}

unsigned waveOutUnprepareHeader(void *hwo, WAVEHDR *h, unsigned size)
{
    if (!hwo) return INVALHANDLE;
    if (!h || size < sizeof *h) return INVALPARAM;
    if (h->dwFlags & WHDR_INQUEUE) return STILLPLAYING;
    h->dwFlags &= ~WHDR_PREPARED;
    return NOERROR;
}

unsigned waveOutWrite(void *hwo, WAVEHDR *h, unsigned size)
{
    device *d = hwo;
    if (!d) return INVALHANDLE;
    if (!h || size < sizeof *h) return INVALPARAM;
    if (!(h->dwFlags & WHDR_PREPARED)) return UNPREPARED;
    if (h->dwFlags & WHDR_INQUEUE) return STILLPLAYING;
    qnode *n = malloc(sizeof *n);
    if (!n) return NOMEM;
    n->hdr = h;
    n->next = NULL;
    h->dwFlags = (h->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE;
    pthread_mutex_lock(&lock);
    if (d->tail) d->tail->next = n; else d->head = n;
    d->tail = n;
    wake_worker(d);
    pthread_mutex_unlock(&lock);
    return NOERROR;
}

/* Takes the queued buffers away from the worker (caller holds the lock). */
static qnode *take_queue(device *d)
{
    qnode *q = d->head;
    d->head = d->tail = NULL;
    return q;
}

/* Returns the queued buffers unplayed. Their WOM_DONE callbacks are made here,
 * on the caller's thread, and a callback already running on the worker is
 * waited for, so that none is pending once this returns (NAudio frees its
 * buffers right after). */
unsigned waveOutReset(void *hwo)
{
    device *d = hwo;
    if (!d) return INVALHANDLE;
    pthread_mutex_lock(&lock);
    qnode *q = take_queue(d);
    d->paused = 0;
    d->played = 0;
    wait_worker(d, 0, 0.5);
    waveproc cb = d->cb;
    uintptr_t inst = d->inst;
    pthread_mutex_unlock(&lock);
    while (q) {
        qnode *n = q;
        q = n->next;
        n->hdr->dwFlags = (n->hdr->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
        if (cb) cb(d, WOM_DONE, inst, (uintptr_t)n->hdr, 0);
        free(n);
    }
    return NOERROR;
}

/* Closes even if buffers are still queued (they are dropped without a
 * callback); waits at most 1 s for the worker thread to end. */
unsigned waveOutClose(void *hwo)
{
    device *d = hwo;
    if (!d) return INVALHANDLE;
    pthread_mutex_lock(&lock);
    qnode *q = take_queue(d);
    if (d->f) {
        patch_sizes(d);
        fclose(d->f);
        d->f = NULL;
    }
    d->closing = 1;
    pthread_cond_broadcast(&d->cond);
    waveproc cb = d->cb;
    uintptr_t inst = d->inst;
    pthread_mutex_unlock(&lock);
    while (q) {
        qnode *n = q;
        q = n->next;
        n->hdr->dwFlags &= ~WHDR_INQUEUE;
        free(n);
    }
    if (cb) cb(d, WOM_CLOSE, inst, 0, 0);
    pthread_mutex_lock(&lock);
    wait_worker(d, 1, 1.0);
    int free_it = !d->running;
    d->orphan = d->running;
    pthread_mutex_unlock(&lock);
    if (free_it) free_device(d);
    return NOERROR;
}

static unsigned set_paused(void *hwo, int paused)
{
    device *d = hwo;
    if (!d) return INVALHANDLE;
    pthread_mutex_lock(&lock);
    d->paused = paused;
    wake_worker(d);
    pthread_mutex_unlock(&lock);
    return NOERROR;
}

unsigned waveOutPause(void *hwo) { return set_paused(hwo, 1); }
unsigned waveOutRestart(void *hwo) { return set_paused(hwo, 0); }

unsigned waveOutGetPosition(void *hwo, MMTIME *t, unsigned size)
{
    device *d = hwo;
    if (!d) return INVALHANDLE;
    if (!t || size < 8) return INVALPARAM;
    pthread_mutex_lock(&lock);
    uint64_t bytes = d->played;
    pthread_mutex_unlock(&lock);
    uint64_t frames = bytes / d->fmt.nBlockAlign;
    if (t->wType == 1)        /* TIME_MS */
        t->value = (uint32_t)(frames * 1000 / d->fmt.nSamplesPerSec);
    else if (t->wType == 2)   /* TIME_SAMPLES */
        t->value = (uint32_t)frames;
    else {                    /* TIME_BYTES, also for unsupported types */
        t->wType = 4;
        t->value = (uint32_t)bytes;
    }
    return NOERROR;
}

/* A NULL handle means device 0, as on Windows. */
static uint32_t device0_volume = 0xFFFFFFFFu;

unsigned waveOutSetVolume(void *hwo, uint32_t vol)
{
    device *d = hwo;
    *(d ? &d->volume : &device0_volume) = vol;
    return NOERROR;
}

unsigned waveOutGetVolume(void *hwo, uint32_t *vol)
{
    device *d = hwo;
    if (!vol) return INVALPARAM;
    *vol = d ? d->volume : device0_volume;
    return NOERROR;
}
