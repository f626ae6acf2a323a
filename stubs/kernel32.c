/* Stand-in for kernel32.dll: the four loader calls that Virtualization imports, on dlopen/dlsym. */
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

static char folder[4096];

int SetDllDirectory(const char *path)
{
    snprintf(folder, sizeof folder, "%s", path ? path : "");
    return 1;
}

void *LoadLibraryEx(const char *fileName, void *file, unsigned flags)
{
    char path[8192];
    const char *name = strrchr(fileName, '\\');

    name = name ? name + 1 : fileName;
    if (!folder[0])
        return dlopen(name, RTLD_NOW);
    snprintf(path, sizeof path, "%s/%s", folder, name);
    return dlopen(path, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *procedureName)
{
    return dlsym(module, procedureName);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
