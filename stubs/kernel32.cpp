// Stand-in for the two Windows kernel32 calls DllHelper makes (GetModuleHandle, GetModuleFileName),
// built as an ELF shared library named kernel32.dll so DllHelper finds the folder l_sdk.dll was
// loaded from.
#include <dlfcn.h>
#include <link.h>
#include <strings.h>
#include <cstring>
#include <string>

namespace {

struct Search { const char *name; std::string path; };

int Visit(dl_phdr_info *info, size_t, void *data)
{
    auto *search = static_cast<Search *>(data);
    const char *slash = strrchr(info->dlpi_name, '/');
    const char *file = slash ? slash + 1 : info->dlpi_name;
    if (*file && strcasecmp(file, search->name) == 0) {
        search->path = info->dlpi_name;
        return 1;
    }
    return 0;
}

} // namespace

extern "C" {

// The handle of an already loaded library with this file name; 0 when none is loaded.
void *GetModuleHandle(const char *moduleName)
{
    if (!moduleName) return nullptr;
    Search search{moduleName, {}};
    dl_iterate_phdr(Visit, &search);
    return search.path.empty() ? nullptr : dlopen(search.path.c_str(), RTLD_LAZY | RTLD_NOLOAD);
}

// Writes the library's full path into fileName and returns its length; 0 on failure.
int GetModuleFileName(void *module, char *fileName, int size)
{
    link_map *map = nullptr;
    if (!module || size <= 0 || dlinfo(module, RTLD_DI_LINKMAP, &map) != 0 || !map) return 0;
    int length = int(strlen(map->l_name));
    if (length >= size) length = size - 1;
    memcpy(fileName, map->l_name, length);
    fileName[length] = '\0';
    return length;
}

} // extern "C"
