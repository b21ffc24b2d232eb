/* Stand-in for the Windows kernel32 serial calls that RS232Comm makes; Windows is not here.
 * Mapped off Windows by the dllmap in src/App.config. It does the real I/O on the file or
 * terminal the port name names, and every call completes at once, as a Windows port does that
 * has its data ready: a read waits up to 3 seconds for data, then reports what it got. */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <sys/eventfd.h>
#include <termios.h>
#include <unistd.h>

intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security,
                    uint32_t disposition, uint32_t attributes, void *template_file)
{
    struct termios raw;
    int fd = open(name, O_RDWR | O_NOCTTY);
    if (fd >= 0 && tcgetattr(fd, &raw) == 0) {
        cfmakeraw(&raw);
        tcsetattr(fd, TCSANOW, &raw);
    }
    return fd;
}

int SetupComm(intptr_t handle, uint32_t in_queue, uint32_t out_queue)
{
    return 1;
}

int PurgeComm(intptr_t handle, uint32_t flags)
{
    if (isatty(handle))
        tcflush(handle, TCIOFLUSH);
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return close(handle) == 0;
}

intptr_t CreateEvent(void *security, int manual_reset, int initial_state, const char *name)
{
    return eventfd(initial_state, 0);
}

int ReadFile(intptr_t handle, unsigned char *buffer, uint32_t length, uint32_t *read_count, void *overlapped)
{
    struct pollfd ready = { handle, POLLIN, 0 };
    int polled;
    /* Mono signals its threads for the collector; a wait cut short that way is made again. */
    while ((polled = poll(&ready, 1, 3000)) < 0 && errno == EINTR)
        ;
    ssize_t n = polled > 0 ? read(handle, buffer, length) : 0;
    *read_count = n > 0 ? n : 0;
    return 1;
}

int WriteFile(intptr_t handle, const unsigned char *buffer, uint32_t length, uint32_t *written, void *overlapped)
{
    ssize_t n = write(handle, buffer, length);
    *written = n > 0 ? n : 0;
    return n == length;
}
