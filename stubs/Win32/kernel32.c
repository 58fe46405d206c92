/* Stand-in for the two kernel32.dll functions 001 and 009 P/Invoke, built into libkernel32.so.
   The event handles they wait on come from the ActiveSync (RAPI) stand-in, whose "device" is this
   machine and is ready at once: a handle it gives is already signalled. Memory passed to LocalFree
   is Marshal.AllocHGlobal's, which is malloc under Mono. */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>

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

/* Returns NULL on success, as LocalFree does. */
void *LocalFree(void *memory)
{
  free(memory);
  return NULL;
}
