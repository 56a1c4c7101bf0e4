/* Stand-in for kernel32.dll on Linux: LoadLibrary finds a library only where a stand-in of it
   is installed as lib<name>.so beside the exes, as Windows finds a DLL beside them; otherwise
   it gives NULL, as Windows does for an absent DLL. As on Windows, a library whose DllMain
   answers FALSE to DLL_PROCESS_ATTACH does not load. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *fileName)
{
    char path[4096], name[1024];
    Dl_info info;
    const char *dot;
    size_t dirLength;
    void *module;
    int (*dllMain)(void *, unsigned int, void *);

    if (!dladdr((void *)LoadLibrary, &info) || !info.dli_fname)
        return NULL;
    dirLength = strrchr(info.dli_fname, '/') - info.dli_fname;
    dot = strrchr(fileName, '.');
    snprintf(name, sizeof name, "%.*s", dot ? (int)(dot - fileName) : (int)strlen(fileName), fileName);
    snprintf(path, sizeof path, "%.*s/lib%s.so", (int)dirLength, info.dli_fname, name);
    module = dlopen(path, RTLD_NOW);
    dllMain = module ? (int (*)(void *, unsigned int, void *))dlsym(module, "DllMain") : NULL;
    if (dllMain && !dllMain(module, 1, NULL)) {
        dlclose(module);
        return NULL;
    }
    return module;
}

int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}
