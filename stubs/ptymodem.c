/*
 * Stand-in for the modem control lines (RTS, DTR) of a real serial port.
 * A pseudo-terminal has none: the kernel answers TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC with
 * ENOTTY, and Mono's SerialPort.Open then fails. Loaded with LD_PRELOAD, this wraps ioctl: only
 * for those four requests, and only when the real call fails with ENOTTY, it keeps the bits in a
 * variable and succeeds. Every other call passes through unchanged.
 * Build: gcc -shared -fPIC -o stubs/ptymodem.so stubs/ptymodem.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

static int modem_bits;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    int *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, int *);
    va_end(ap);

    if (real_ioctl == NULL)
    {
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY)
    {
        switch (request)
        {
        case TIOCMGET:
            *arg = modem_bits;
            return 0;
        case TIOCMSET:
            modem_bits = *arg;
            return 0;
        case TIOCMBIS:
            modem_bits |= *arg;
            return 0;
        case TIOCMBIC:
            modem_bits &= ~*arg;
            return 0;
        }
    }
    return result;
}
