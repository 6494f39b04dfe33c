/* Stand-in for the modem control lines of a real serial port, for use with
 * LD_PRELOAD=libptyioctl.so on Linux/Mono: System.IO.Ports.SerialPort (through
 * libMonoPosixHelper) issues TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC, which fail on
 * a pseudo-terminal (e.g. a socat pty pair) with ENOTTY or EINVAL, so Open
 * throws "Inappropriate ioctl for device". This wraps ioctl(): when one of those
 * four requests fails that way it succeeds instead, TIOCMGET reporting
 * DSR, CTS and CD as set. Every other call passes through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl) {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
        if (!real_ioctl) { errno = ENOSYS; return -1; }
    }
    int saved = errno;
    int r = real_ioctl(fd, request, arg);
    if (r == -1 && (errno == ENOTTY || errno == EINVAL) &&
        (request == TIOCMGET || request == TIOCMSET ||
         request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET) {
            if (!arg) return r;
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        }
        errno = saved;
        return 0;
    }
    return r;
}
