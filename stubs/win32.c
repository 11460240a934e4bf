/*
 * 替身（stand-in）：Linux上代替Windows的kernel32.dll和winspool.Drv，只含程序调用的入口。
 * 构建时用gcc编译为libkernel32.dll.so和libwinspool.Drv.so，放在程序集旁边（.NET在Linux上按这两个名字查找）。
 * kernel32：端口就是当前目录下同名的文件，文件存在即端口已连接（OPEN_EXISTING），写入追加到文件。
 * winspool：打印机就是当前目录下的printers/<打印机名称>文件，文件存在即已安装，打印作业的字节追加到文件。
 */
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

int CreateFile(const char *name, unsigned int access, unsigned int share, void *security, unsigned int disposition, unsigned int flags, void *template_file)
{
    return open(name, O_WRONLY | O_APPEND);
}

int WriteFile(int handle, const void *buffer, int count, unsigned int *written, void *overlapped)
{
    ssize_t result = write(handle, buffer, count);
    *written = result < 0 ? 0 : (unsigned int)result;
    return result == count;
}

int CloseHandle(int handle)
{
    return close(handle) == 0;
}

int OpenPrinterA(const char *name, intptr_t *printer, void *defaults)
{
    char path[4096];
    snprintf(path, sizeof path, "printers/%s", name);
    *printer = open(path, O_WRONLY | O_APPEND);
    return *printer >= 0;
}

int StartDocPrinterA(intptr_t printer, int level, void *doc_info)
{
    return printer > 0;
}

int StartPagePrinter(intptr_t printer)
{
    return printer > 0;
}

int WritePrinter(intptr_t printer, const void *buffer, int count, int *written)
{
    ssize_t result = write((int)printer, buffer, count);
    *written = result < 0 ? 0 : (int)result;
    return result == count;
}

int EndPagePrinter(intptr_t printer)
{
    return printer > 0;
}

int EndDocPrinter(intptr_t printer)
{
    return printer > 0;
}

int ClosePrinter(intptr_t printer)
{
    return close((int)printer) == 0;
}
