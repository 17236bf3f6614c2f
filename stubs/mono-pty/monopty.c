/*
 * Not a stand-in: a fix-up that lets Debian's Mono 6.8 open a pseudo-terminal with SerialPort.
 * SerialPort.Open sets the DTR and RTS lines with TIOCMGET/TIOCMSET, which a pseudo-terminal does
 * not have; Linux answers ENOTTY and Mono 6.8 fails the open. Loaded with LD_PRELOAD (see
 * with-pty.sh), this answers those requests on a pseudo-terminal as "no lines set" and "done".
 * Every other ioctl, and every real serial port, goes to the C library untouched.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *argument;
    int result;

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, argument);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)argument = 0;
        return 0;
    }
    return result;
}
