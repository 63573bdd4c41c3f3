/*
 * Stand-in for the Windows library shell32, built as libshell32.so so that Mono finds it for
 * XNetAPI's DllImport("shell32.dll"). It holds the one call the library makes:
 * SHGetSpecialFolderPath, of which only the shared documents folder is known here.
 */
#include <string.h>

#define CSIDL_COMMON_DOCUMENTS 0x2e

/* The machine's shared folder, the same root Mono gives for CommonApplicationData. */
int SHGetSpecialFolderPath(void *hwnd, char *path, int folder, int create)
{
    if (folder != CSIDL_COMMON_DOCUMENTS)
        return 0;
    strcpy(path, "/usr/share");
    return 1;
}
