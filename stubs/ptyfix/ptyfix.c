/* Stand-in for a real serial line's modem control lines, for the coil stand-in's
 * pseudo-terminal. Mono's SerialPort sets DTR and RTS with the modem-line ioctls, which a
 * pseudo-terminal answers with ENOTTY, so opening it fails. Loaded with LD_PRELOAD, this turns
 * that answer into success for those four requests (TIOCMGET reads no lines set) and passes
 * every other call through unchanged. */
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
  int result;

  va_start(args, request);
  arg = va_arg(args, void *);
  va_end(args);
  if (!real_ioctl)
    real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
  result = real_ioctl(fd, request, arg);
  if (result == -1 && errno == ENOTTY &&
      (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
    if (request == TIOCMGET)
      *(int *)arg = 0;
    return 0;
  }
  return result;
}
