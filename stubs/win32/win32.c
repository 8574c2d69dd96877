/*
 * Stands in for the Windows system libraries kernel32.dll and advapi32.dll under Mono, for the calls
 * the VR-RS100 service and the VR_RS100_Download program make through NativeMethods.cs:
 * - kernel32: CreateMutexW (named mutex of the memory-map link), WaitForSingleObject, ReleaseMutex,
 *   CloseHandle;
 * - advapi32: SetServiceStatus (there is no Windows service controller to report to: it succeeds);
 * - kernel32 and user32 for the download program's keep-awake while it downloads: SetThreadExecutionState
 *   (kept per thread, the previous state returned; there is no power manager here to tell) and SendInput
 *   (there is no Windows input stream: no event is inserted, 0 is returned).
 * A named mutex is a process-shared, robust, recursive pthread mutex in a POSIX shared-memory object
 * (/dev/shm/w32mutex.<name>, '\' and '/' of the name as '_'), so it is one mutex for all processes that
 * open the name, owned by a thread; a holder that dies leaves it abandoned (WAIT_ABANDONED).
 * Errors go to errno with their Win32 codes, which is what Mono reads for SetLastError.
 * The programs' App.config maps kernel32.dll/advapi32.dll (and user32.dll) to this library (<dllmap>).
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;
typedef void *HANDLE;

#define WAIT_OBJECT_0 0x00000000u
#define WAIT_ABANDONED 0x00000080u
#define WAIT_TIMEOUT 0x00000102u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_OWNER 288
#define ERROR_ALREADY_EXISTS 183

/* The shared part of a mutex; ready is set once the creator has initialised the mutex. */
typedef struct {
    pthread_mutex_t mutex;
    volatile int ready;
} shared_mutex;

#define MAX_HANDLES 256
#define HANDLE_BASE 0x4000

static shared_mutex *handles[MAX_HANDLES];
static pthread_mutex_t table_lock = PTHREAD_MUTEX_INITIALIZER;

static void init_mutex(shared_mutex *m)
{
    pthread_mutexattr_t attr;
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutexattr_setrobust(&attr, PTHREAD_MUTEX_ROBUST);
    pthread_mutexattr_setpshared(&attr, PTHREAD_PROCESS_SHARED);
    pthread_mutex_init(&m->mutex, &attr);
    pthread_mutexattr_destroy(&attr);
    __atomic_store_n(&m->ready, 1, __ATOMIC_RELEASE);
}

/* Opens or creates the shared object of a named mutex; *existed tells whether it was there. */
static shared_mutex *open_named(const WCHAR *name, int *existed)
{
    char path[256] = "/w32mutex.";
    size_t n = 10;
    for (; *name && n < sizeof(path) - 4; name++) {
        WCHAR c = *name;
        if (c < 0x80) {
            path[n++] = (c == '\\' || c == '/') ? '_' : (char)c;
        } else {
            /* UTF-16 unit as UTF-8 (a surrogate half stays as it is: the name only has to be stable) */
            if (c < 0x800) {
                path[n++] = (char)(0xC0 | (c >> 6));
            } else {
                path[n++] = (char)(0xE0 | (c >> 12));
                path[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            }
            path[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    path[n] = '\0';

    int fd = shm_open(path, O_RDWR | O_CREAT | O_EXCL, 0666);
    *existed = fd < 0 && errno == EEXIST;
    if (*existed)
        fd = shm_open(path, O_RDWR, 0666);
    if (fd < 0)
        return NULL;
    if (!*existed) {
        fchmod(fd, 0666);
        if (ftruncate(fd, sizeof(shared_mutex)) != 0) {
            close(fd);
            shm_unlink(path);
            return NULL;
        }
    } else {
        /* the creator may not have sized the object yet */
        struct stat st;
        while (fstat(fd, &st) == 0 && st.st_size < (off_t)sizeof(shared_mutex))
            usleep(1000);
    }
    shared_mutex *m = mmap(NULL, sizeof(shared_mutex), PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    close(fd);
    if (m == MAP_FAILED)
        return NULL;
    if (!*existed)
        init_mutex(m);
    else
        while (!__atomic_load_n(&m->ready, __ATOMIC_ACQUIRE))
            usleep(1000);
    return m;
}

static shared_mutex *lookup(HANDLE h)
{
    uintptr_t i = (uintptr_t)h - HANDLE_BASE;
    if ((uintptr_t)h < HANDLE_BASE || i >= MAX_HANDLES)
        return NULL;
    pthread_mutex_lock(&table_lock);
    shared_mutex *m = handles[i];
    pthread_mutex_unlock(&table_lock);
    return m;
}

/* Every caller names its mutex (the memory-map link's); an unnamed one is not made. */
HANDLE CreateMutexW(void *attributes, BOOL initialOwner, const WCHAR *name)
{
    (void)attributes;
    int existed = 0;
    shared_mutex *m = name ? open_named(name, &existed) : NULL;
    if (!m)
        return NULL;

    pthread_mutex_lock(&table_lock);
    int i;
    for (i = 0; i < MAX_HANDLES && handles[i]; i++)
        ;
    if (i < MAX_HANDLES)
        handles[i] = m;
    pthread_mutex_unlock(&table_lock);
    if (i == MAX_HANDLES) {
        errno = ENFILE;
        return NULL;
    }
    if (initialOwner && !existed && pthread_mutex_lock(&m->mutex) == EOWNERDEAD)
        pthread_mutex_consistent(&m->mutex);
    errno = existed ? ERROR_ALREADY_EXISTS : 0;
    return (HANDLE)(uintptr_t)(HANDLE_BASE + i);
}

DWORD WaitForSingleObject(HANDLE h, DWORD milliseconds)
{
    shared_mutex *m = lookup(h);
    if (!m) {
        errno = ERROR_INVALID_HANDLE;
        return WAIT_FAILED;
    }
    int rc;
    if (milliseconds == INFINITE) {
        rc = pthread_mutex_lock(&m->mutex);
    } else {
        struct timespec t;
        clock_gettime(CLOCK_REALTIME, &t);
        t.tv_sec += milliseconds / 1000;
        t.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
        if (t.tv_nsec >= 1000000000L) {
            t.tv_sec++;
            t.tv_nsec -= 1000000000L;
        }
        rc = pthread_mutex_timedlock(&m->mutex, &t);
    }
    if (rc == 0)
        return WAIT_OBJECT_0;
    if (rc == EOWNERDEAD) {
        pthread_mutex_consistent(&m->mutex);
        return WAIT_ABANDONED;
    }
    if (rc == ETIMEDOUT)
        return WAIT_TIMEOUT;
    errno = rc;
    return WAIT_FAILED;
}

BOOL ReleaseMutex(HANDLE h)
{
    shared_mutex *m = lookup(h);
    if (!m) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    if (pthread_mutex_unlock(&m->mutex) != 0) {
        errno = ERROR_NOT_OWNER;
        return 0;
    }
    return 1;
}

/* Closes this process's handle; the named object stays in /dev/shm for the other processes. */
BOOL CloseHandle(HANDLE h)
{
    shared_mutex *m = lookup(h);
    if (!m) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    uintptr_t i = (uintptr_t)h - HANDLE_BASE;
    pthread_mutex_lock(&table_lock);
    handles[i] = NULL;
    pthread_mutex_unlock(&table_lock);
    munmap(m, sizeof(shared_mutex));
    return 1;
}

/* advapi32: the service's state reports (start pending, running, stop pending, stopped). */
BOOL SetServiceStatus(HANDLE serviceHandle, const void *serviceStatus)
{
    (void)serviceHandle;
    (void)serviceStatus;
    return 1;
}

/* kernel32: the calling thread's execution state; without ES_CONTINUOUS a request only resets the idle
   timers and leaves the state as it was. */
#define ES_CONTINUOUS 0x80000000u
static __thread DWORD execution_state = ES_CONTINUOUS;

DWORD SetThreadExecutionState(DWORD flags)
{
    DWORD previous = execution_state;
    if (flags & ES_CONTINUOUS)
        execution_state = flags;
    return previous;
}

/* user32: synthesized keyboard and mouse input; nothing here takes it, so no event is inserted. */
unsigned int SendInput(unsigned int count, const void *inputs, int size)
{
    (void)count;
    (void)inputs;
    (void)size;
    return 0;
}
