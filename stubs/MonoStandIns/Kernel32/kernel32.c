/* Stand-in for kernel32's GetVersionEx under Mono: reports Windows Server 2003 (5.2, server product type). Built as libkernel32.so:
   gcc -shared -fPIC -o libkernel32.so kernel32.c ; mapped by Obvilin.Common.dll.config (dllmap). */
#include <string.h>
typedef struct {
    int dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
    unsigned short szCSDVersion[128];
    short wServicePackMajor, wServicePackMinor, wSuiteMask;
    unsigned char wProductType, wReserved;
} OSVERSIONINFOEXW;
int GetVersionEx(OSVERSIONINFOEXW *info) {
    int size = info->dwOSVersionInfoSize;
    memset(((char *)info) + 4, 0, size - 4);
    info->dwMajorVersion = 5; info->dwMinorVersion = 2; info->dwBuildNumber = 3790; info->dwPlatformId = 2;
    if (size >= (int)sizeof(OSVERSIONINFOEXW)) info->wProductType = 3;
    return 1;
}
