/* Stand-in support, not part of the product: an LD_PRELOAD shim for running the library against the
 * device stand-in. A pseudo-terminal has no modem-control lines, so TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC
 * fail on it with ENOTTY, and System.IO.Ports cannot open it with DTR set. On a pty slave this shim
 * answers them instead, keeping the lines each descriptor set; every other call goes to the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

static int lines[4096];

static int is_pty(int fd)
{
	struct stat st;
	/* Unix98 pty slaves have majors 136 to 143. */
	return fd >= 0 && fd < 4096 && fstat(fd, &st) == 0 && S_ISCHR(st.st_mode)
		&& major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list args;
	va_start(args, request);
	void *arg = va_arg(args, void *);
	va_end(args);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	int result = real(fd, request, arg);
	if (result != -1 || errno != ENOTTY || !is_pty(fd))
		return result;
	int *bits = arg;
	switch (request) {
	case TIOCMGET: *bits = lines[fd]; return 0;
	case TIOCMSET: lines[fd] = *bits; return 0;
	case TIOCMBIS: lines[fd] |= *bits; return 0;
	case TIOCMBIC: lines[fd] &= ~*bits; return 0;
	}
	errno = ENOTTY;
	return result;
}
