/*
 * 替身（stand-in）：串口线的调制解调控制线（RTS/CTS/DTR/DSR），LD_PRELOAD库。
 * 伪终端（socat连接的一对pty）没有这些线，System.IO.Ports读写CtsHolding、DsrHolding、RtsEnable、DtrEnable时
 * ioctl失败（ENOTTY）。这里包装ioctl：真实调用以ENOTTY失败的TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC，
 * 按文件描述符保存线的状态位并返回成功。真实串口有这些线，不会走到这里。
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines[4096];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    int *bits = va_arg(args, int *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, bits);
    if (result != -1 || errno != ENOTTY || fd < 0 || fd >= 4096)
        return result;
    switch (request)
    {
    case TIOCMGET:
        *bits = lines[fd];
        return 0;
    case TIOCMSET:
        lines[fd] = *bits;
        return 0;
    case TIOCMBIS:
        lines[fd] |= *bits;
        return 0;
    case TIOCMBIC:
        lines[fd] &= ~*bits;
        return 0;
    }
    return result;
}
