/* A stand-in part, not the robot: answers the modem-line ioctls a pseudo-terminal refuses,
 * so Mono's SerialPort can open the robot stand-in's pty. Load it with LD_PRELOAD.
 * Build: gcc -shared -fPIC -o modemlines.so modemlines.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

/* DTR and RTS as last set; TIOCMGET adds CTS, DSR and CD, as a connected device shows. */
static int lines = TIOCM_DTR | TIOCM_RTS;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, request, arg);
    int e = errno;
    if (r == 0 || (e != ENOTTY && e != EINVAL) || !isatty(fd)) {
        errno = e;
        return r;
    }
    int *v = arg;
    switch (request) {
    case TIOCMGET: *v = lines | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR; return 0;
    case TIOCMSET: lines = *v & (TIOCM_DTR | TIOCM_RTS); return 0;
    case TIOCMBIS: lines |= *v & (TIOCM_DTR | TIOCM_RTS); return 0;
    case TIOCMBIC: lines &= ~*v; return 0;
    }
    errno = e;
    return r;
}
