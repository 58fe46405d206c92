/* Stand-in for the kernel32.dll function 001 and 009 call, WaitForSingleObjectEx, built into
   libkernel32.so. The event handles they wait on come from the ActiveSync (RAPI) stand-in, whose
   "device" is this machine and is ready at once: a handle it gives is already signalled. */
#include <errno.h>
#include <stdint.h>

#define WAIT_OBJECT_0 0
#define WAIT_FAILED 0xFFFFFFFFu

uint32_t WaitForSingleObjectEx(void *handle, int milliseconds, int alertable)
{
  if (!handle)
  {
    errno = 6; /* ERROR_INVALID_HANDLE */
    return WAIT_FAILED;
  }
  return WAIT_OBJECT_0;
}
