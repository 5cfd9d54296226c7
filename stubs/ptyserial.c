/* Stand-in helper, not part of the program: an LD_PRELOAD library that lets Mono's SerialPort
   open the pseudo-terminal of stubs/programmer.py. Open() sets DTR/RTS with the TIOCMGET and
   TIOCMSET ioctls, which a pty refuses with ENOTTY ("Inappropriate ioctl for device"); here
   exactly those two succeed when the real call fails so, TIOCMGET reporting 0. Real serial
   ports are unaffected. Build: gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, request, arg);
    if (r == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return r;
}
