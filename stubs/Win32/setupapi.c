/* Stand-in for Windows' setupapi.dll, built into libsetupapi.so (used by 003 DriverInstaller).
   SetupCopyOEMInf copies an .inf into the folder named by $SETUPAPI_INF_DIR, which stands for
   %windir%\Inf, as oemN.inf, reusing an identical copy as Windows does. On failure it returns 0 with
   errno set to the Windows error code; Mono hands errno to Marshal.GetLastWin32Error. */
#include <dirent.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

/* Reads a whole file into a malloc'd buffer; NULL with errno set when it can't. */
static char *read_file(const char *path, long *len)
{
  FILE *f = fopen(path, "rb");
  char *buf = NULL;
  if (!f)
    return NULL;
  if (fseek(f, 0, SEEK_END) == 0 && (*len = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0
      && (buf = malloc(*len + 1)) && fread(buf, 1, *len, f) != (size_t)*len)
  {
    free(buf);
    buf = NULL;
    errno = EIO;
  }
  fclose(f);
  return buf;
}

int SetupCopyOEMInf(const char *src, const char *media, int mediaType, int style,
                    char *dest, int destSize, int *required, char *component)
{
  const char *dir = getenv("SETUPAPI_INF_DIR");
  char path[4096];
  long len, oldLen;
  char *data, *old, *end;
  int n, same = 0, saved;
  FILE *f;
  DIR *d;
  struct dirent *e;

  if (!dir || !*dir)
  {
    errno = 3; /* ERROR_PATH_NOT_FOUND */
    return 0;
  }
  if (!(data = read_file(src, &len)))
    return 0; /* errno 2 (ENOENT) is ERROR_FILE_NOT_FOUND */
  /* An oemN.inf that holds the same bytes is reported, whatever its number; else the first free one takes the copy. */
  if ((d = opendir(dir)))
  {
    while (!same && (e = readdir(d)))
    {
      if (strncmp(e->d_name, "oem", 3) != 0 || e->d_name[3] < '0' || e->d_name[3] > '9'
          || (strtol(e->d_name + 3, &end, 10), strcmp(end, ".inf") != 0))
        continue;
      snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
      if ((old = read_file(path, &oldLen)))
      {
        same = oldLen == len && memcmp(old, data, len) == 0;
        free(old);
      }
    }
    closedir(d);
  }
  for (n = 0; !same; n++)
  {
    snprintf(path, sizeof path, "%s/oem%d.inf", dir, n);
    if (access(path, F_OK) != 0)
      break;
  }
  if (required)
    *required = (int)strlen(path) + 1;
  if (destSize < (int)strlen(path) + 1)
  {
    free(data);
    errno = 122; /* ERROR_INSUFFICIENT_BUFFER */
    return 0;
  }
  if (!same)
  {
    if (!(f = fopen(path, "wb")))
    {
      free(data);
      return 0;
    }
    saved = fwrite(data, 1, len, f) == (size_t)len;
    if (fclose(f) != 0 || !saved)
    {
      free(data);
      errno = 29; /* ERROR_WRITE_FAULT */
      return 0;
    }
  }
  free(data);
  if (dest)
    strcpy(dest, path);
  return 1;
}
