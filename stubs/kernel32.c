/* Stand-in for Windows' kernel32.dll, which Mono on Linux lacks: the three calls that
   MMedica.cs makes, on dlopen. Built as libkernel32.so beside MMEDICA.exe. */
#include <dlfcn.h>
#include <stddef.h>

void *LoadLibrary(const char *dllToLoad)
{
    return dlopen(dllToLoad, RTLD_NOW);
}

void *GetProcAddress(void *hModule, const char *procedureName)
{
    return dlsym(hModule, procedureName);
}

/* Win32 BOOL; CLicense and CRole call it even when loading failed. */
int FreeLibrary(void *hModule)
{
    return hModule != NULL && dlclose(hModule) == 0;
}
