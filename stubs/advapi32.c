/* Stand-in for the service control manager part of Windows' advapi32.dll on a host without Windows.
   The installed services are the lines "name<TAB>start type<TAB>binary path" of services.txt in
   this library's folder, which the InstallUtil.exe stand-in writes. */
#include "wide.h"
#include <fcntl.h>
#include <strings.h>
#include <unistd.h>

typedef struct {
    uint32_t dwServiceType, dwStartType, dwErrorControl;
    wchar16 *lpBinaryPathName, *lpLoadOrderGroup;
    uint32_t dwTagId;
    wchar16 *lpDependencies, *lpServiceStartName, *lpDisplayName;
} QUERY_SERVICE_CONFIGW;

/* A handle owns an open descriptor, as a Windows handle owns a kernel object, so a handle left open
   shows among the process's open descriptors. A service handle also holds the service's name. */
typedef struct {
    int fd;
    char *name;
} sc_handle;

static sc_handle *open_handle(char *name)
{
    sc_handle *h = malloc(sizeof *h);
    h->fd = open("/dev/null", O_RDONLY);
    h->name = name;
    return h;
}

/* Finds the service in the store; gives its start type and binary path, or 0 when it isn't there. */
static int lookup(const char *name, unsigned *start, char *path, size_t size)
{
    char store[4096], line[4096];
    int found = 0;
    FILE *f;
    own_folder(store, sizeof store, "services.txt");
    if ((f = fopen(store, "r")) == NULL)
        return 0;
    while (!found && fgets(line, sizeof line, f)) {
        char *start_type, *binary;
        line[strcspn(line, "\r\n")] = 0;
        start_type = strchr(line, '\t');
        binary = start_type ? strchr(start_type + 1, '\t') : NULL;
        if (binary == NULL)
            continue;
        *start_type = 0;
        if ((found = !strcasecmp(line, name)) && start) {
            *start = atoi(start_type + 1);
            snprintf(path, size, "%s", binary + 1);
        }
    }
    fclose(f);
    return found;
}

void *OpenSCManagerW(const wchar16 *machine, const wchar16 *database, uint32_t access)
{
    return open_handle(NULL);
}

/* The handle of a service, or NULL when the store doesn't hold it. */
void *OpenServiceW(void *scm, const wchar16 *name, uint32_t access)
{
    char *service = to_utf8(name);
    if (lookup(service, NULL, NULL, 0))
        return open_handle(service);
    free(service);
    return NULL;
}

/* Fills the structure, with its strings after it in the same buffer. */
int QueryServiceConfigW(void *service, QUERY_SERVICE_CONFIGW *config, uint32_t size, uint32_t *needed)
{
    char path[4096];
    unsigned start;
    wchar16 *strings = (wchar16 *)(config + 1);
    int room = ((int)size - (int)sizeof *config) / 2, n;
    if (!lookup(((sc_handle *)service)->name, &start, path, sizeof path))
        return 0;
    *needed = sizeof *config + 2 * (strlen(path) + 2);
    if (room < (int)strlen(path) + 2)
        return 0;
    n = from_utf8(path, strings, room - 1);
    memset(config, 0, sizeof *config);
    config->dwServiceType = 0x10; /* SERVICE_WIN32_OWN_PROCESS */
    config->dwStartType = start;
    config->dwErrorControl = 1; /* SERVICE_ERROR_NORMAL */
    config->lpBinaryPathName = strings;
    strings[n + 1] = 0;
    config->lpLoadOrderGroup = config->lpDependencies = config->lpServiceStartName =
        config->lpDisplayName = strings + n + 1;
    return 1;
}

int CloseServiceHandle(void *handle)
{
    sc_handle *h = handle;
    close(h->fd);
    free(h->name);
    free(h);
    return 1;
}
