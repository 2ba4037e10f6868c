/* LD_PRELOAD shim for running Mono's System.IO.Ports.SerialPort against the serial pinpad stand-in
 * on a pseudo-terminal. A pty has no modem-control lines, so TIOCMBIS/TIOCMBIC/TIOCMSET/TIOCMGET fail
 * with ENOTTY/EINVAL and SerialPort.Open() throws: the shim makes those calls succeed (TIOCMGET
 * reports DSR|CTS|CD). A pty has no parity either: the kernel drops PARENB and glibc's tcsetattr then
 * fails with EINVAL, so a tcsetattr refused that way is retried without parity. Every other call
 * passes through.
 * Build: gcc -shared -fPIC -o stubs/Pinpad/bin/libptyioctl.so stubs/Pinpad/ptyioctl.c -ldl
 * Use:   LD_PRELOAD=$PWD/stubs/Pinpad/bin/libptyioctl.so MONO_IOMAP=all mono RenlarexExample.exe ... */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

int ioctl(int fd, unsigned long req, ...) {
  static int (*real)(int, unsigned long, ...) = 0;
  va_list ap; va_start(ap, req); void *arg = va_arg(ap, void *); va_end(ap);
  if (!real) real = dlsym(RTLD_NEXT, "ioctl");
  int r = real(fd, req, arg);
  if (r == -1 && (errno == ENOTTY || errno == EINVAL) &&
      (req == TIOCMBIS || req == TIOCMBIC || req == TIOCMSET || req == TIOCMGET)) {
    if (req == TIOCMGET && arg) *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
    errno = 0; return 0;
  }
  return r;
}

int tcsetattr(int fd, int act, const struct termios *t) {
  static int (*real)(int, int, const struct termios *) = 0;
  if (!real) real = dlsym(RTLD_NEXT, "tcsetattr");
  int r = real(fd, act, t);
  if (r == -1 && errno == EINVAL && (t->c_cflag & PARENB)) {
    struct termios c = *t;
    c.c_cflag &= ~(PARENB | PARODD);
    r = real(fd, act, &c);
  }
  return r;
}
