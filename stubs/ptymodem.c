/* Stand-in for a UART's modem-control lines (DTR, RTS, CTS...), loaded with LD_PRELOAD.
 * A pseudo-terminal has no such lines: Mono's SerialPort.Open sets DTR through
 * TIOCMGET/TIOCMSET, which a pty refuses with ENOTTY. Where the real ioctl fails so, these four
 * requests report success (TIOCMGET: no line set); every other call is passed on unchanged.
 * Build: gcc -shared -fPIC -o stubs/libptymodem.so stubs/ptymodem.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int ret;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
    {
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }
    ret = real_ioctl(fd, request, arg);
    if (ret == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
        }
        return 0;
    }
    return ret;
}
