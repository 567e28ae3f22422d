/*
 * MONO WORKAROUND (test bench only): LD_PRELOAD library that lets Mono 6.8's SerialPort open a
 * pseudo-terminal such as the register stand-in's /dev/ttyUSB* link.
 * SerialPort.Open sets DTR and RTS through libMonoPosixHelper's set_signal, which uses
 * ioctl(TIOCMGET/TIOCMSET); a pty has no modem lines and answers ENOTTY, so Open throws.
 * This wraps ioctl(): the real call runs first, and only when a modem-line request fails with
 * ENOTTY or EINVAL is success faked: TIOCMGET reports CD, CTS and DSR up plus the DTR/RTS last set.
 * The rest of Mono's serial code (tcsetattr with a standard baud rate, tcflush, FIONREAD,
 * TIOCOUTQ, poll) works on a pty as it is.
 * Build: gcc -shared -fPIC -o libptyshim.so ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DTR | TIOCM_RTS;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int rc = real_ioctl(fd, request, arg);
    if (rc != -1 || (errno != ENOTTY && errno != EINVAL) || !arg)
        return rc;

    int *bits = (int *)arg;
    switch (request) {
    case TIOCMGET: *bits = TIOCM_CAR | TIOCM_CTS | TIOCM_DSR | lines; break;
    case TIOCMSET: lines = *bits & (TIOCM_DTR | TIOCM_RTS); break;
    case TIOCMBIS: lines |= *bits & (TIOCM_DTR | TIOCM_RTS); break;
    case TIOCMBIC: lines &= ~*bits; break;
    default: return rc;
    }
    return 0;
}
