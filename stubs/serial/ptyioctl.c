/*
 * Part of the serial device stand-in (stubs/with-standins.sh), loaded with LD_PRELOAD into the
 * program under test. Mono's SerialPort.Open sets DTR and RTS, which a pseudo-terminal refuses
 * ("Inappropriate ioctl for device"). Where the real call fails, the modem-line requests
 * TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC succeed instead (TIOCMGET reports no line set).
 * Every other request goes to the real ioctl unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *argument;

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, argument);
    if (result == -1 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)argument = 0;
        return 0;
    }
    return result;
}
