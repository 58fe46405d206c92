/* Stand-in for Windows CE's coredll.dll, built into libcoredll.so (P/Invoked by 005, 007 and 008).
   The terminal is this machine: GetTickCount counts real milliseconds, GlobalMemoryStatus reads
   /proc/meminfo, SystemParametersInfo names this system. It has no speaker, no OEM hardware layer and
   no settable clock of its own, so PlaySound, MessageBeep, KernelIoControl and SetLocalTime fail as on
   a device without them; errno carries the Windows error code to Marshal.GetLastWin32Error. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/utsname.h>
#include <time.h>

/* Milliseconds since the system started, wrapping at 2^32 as on Windows CE. */
uint32_t GetTickCount(void)
{
  struct timespec ts;
  clock_gettime(CLOCK_MONOTONIC, &ts);
  return (uint32_t)((uint64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

/* No sound device: nothing is played, as PlaySound and MessageBeep answer without one. */
int PlaySound(const void *sound, void *hmod, uint32_t flags)
{
  errno = 50; /* ERROR_NOT_SUPPORTED */
  return 0;
}

int MessageBeep(uint32_t type)
{
  errno = 50;
  return 0;
}

/* No OEM hardware abstraction layer answers any IOCTL here. */
int KernelIoControl(uint32_t code, void *in, int inSize, void *out, int outSize, int *returned)
{
  errno = 50;
  return 0;
}

/* The clock is the machine's, which a terminal program may not set. */
int SetLocalTime(const void *time)
{
  errno = 5; /* ERROR_ACCESS_DENIED */
  return 0;
}

#define SM_CXVSCROLL 2

/* The width of a vertical scroll bar as Mono's WinForms draws it. */
int GetSystemMetrics(int index)
{
  return index == SM_CXVSCROLL ? 16 : 0;
}

#define SPI_GETPLATFORMTYPE 257
#define SPI_GETOEMINFO 258

/* Platform type and OEM name (as UTF-16 into a buffer of size characters): this system's name and
   machine, e.g. "Linux" and "Linux x86_64". */
int SystemParametersInfo(uint32_t action, uint32_t size, uint16_t *text, uint32_t winIni)
{
  struct utsname u;
  char name[sizeof u.sysname + sizeof u.machine + 1];
  uint32_t i;
  if ((action != SPI_GETPLATFORMTYPE && action != SPI_GETOEMINFO) || !text || !size || uname(&u) != 0)
  {
    errno = 87; /* ERROR_INVALID_PARAMETER */
    return 0;
  }
  if (action == SPI_GETPLATFORMTYPE)
    snprintf(name, sizeof name, "%s", u.sysname);
  else
    snprintf(name, sizeof name, "%s %s", u.sysname, u.machine);
  for (i = 0; i + 1 < size && name[i]; i++)
    text[i] = (unsigned char)name[i];
  text[i] = 0;
  return 1;
}

/* Window longs kept per window and index; WinForms under X11 reads none of them. */
static struct { void *hwnd; int index, value; } longs[256];

static int find_long(void *hwnd, int index)
{
  int i;
  for (i = 0; i < 256 && longs[i].hwnd; i++)
    if (longs[i].hwnd == hwnd && longs[i].index == index)
      return i;
  return i;
}

int GetWindowLong(void *hwnd, int index)
{
  int i = find_long(hwnd, index);
  return i < 256 ? longs[i].value : 0;
}

/* Returns the previous value; 0 with ERROR_NOT_ENOUGH_MEMORY once the table is full. */
int SetWindowLong(void *hwnd, int index, int value)
{
  int i = find_long(hwnd, index), old;
  if (i == 256)
  {
    errno = 8;
    return 0;
  }
  old = longs[i].hwnd ? longs[i].value : 0;
  longs[i].hwnd = hwnd;
  longs[i].index = index;
  longs[i].value = value;
  return old;
}

/* Windows CE's MEMORYSTATUS: eight DWORDs. */
typedef struct
{
  uint32_t dwLength, dwMemoryLoad, dwTotalPhys, dwAvailPhys, dwTotalPageFile, dwAvailPageFile,
    dwTotalVirtual, dwAvailVirtual;
} MEMORYSTATUS;

/* A "Key: N kB" line of a /proc file, in kB. */
static unsigned long long proc_kb(const char *file, const char *key)
{
  char line[256];
  unsigned long long kb = 0;
  size_t len = strlen(key);
  FILE *f = fopen(file, "r");
  if (!f)
    return 0;
  while (fgets(line, sizeof line, f))
    if (strncmp(line, key, len) == 0 && line[len] == ':')
    {
      sscanf(line + len + 1, "%llu", &kb);
      break;
    }
  fclose(f);
  return kb;
}

/* Bytes, at most 4 GB - 1 as GlobalMemoryStatus gives them. */
static uint32_t bytes(unsigned long long kb)
{
  return kb * 1024 > UINT32_MAX ? UINT32_MAX : (uint32_t)(kb * 1024);
}

/* Physical memory and swap of this machine; virtual memory is a 32-bit process's 2 GB less what
   this process holds in memory. */
void GlobalMemoryStatus(MEMORYSTATUS *status)
{
  unsigned long long total = proc_kb("/proc/meminfo", "MemTotal"), avail = proc_kb("/proc/meminfo", "MemAvailable");
  uint32_t used = bytes(proc_kb("/proc/self/status", "VmRSS"));
  status->dwLength = sizeof *status;
  status->dwMemoryLoad = total ? (uint32_t)(100 - avail * 100 / total) : 0;
  status->dwTotalPhys = bytes(total);
  status->dwAvailPhys = bytes(avail);
  status->dwTotalPageFile = bytes(proc_kb("/proc/meminfo", "SwapTotal"));
  status->dwAvailPageFile = bytes(proc_kb("/proc/meminfo", "SwapFree"));
  status->dwTotalVirtual = 0x80000000u;
  status->dwAvailVirtual = used < status->dwTotalVirtual ? status->dwTotalVirtual - used : 0;
}
