/* Stand-in for tvsutil.dll, the product's native helper library (not in this tree), used only off
   Windows: Mono finds "tvsutil.dll" as libtvsutil.so beside the program. It holds KillProcess, the
   one function of the library that the code which runs here calls. The program of a process is its
   executable file or, for a Mono process, the assembly that it runs. */
#include <ctype.h>
#include <dirent.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

static const char *base_name(const char *path)
{
    const char *slash = strrchr(path, '/');
    return slash ? slash + 1 : path;
}

/* Whether the process pid runs the program name, compared ignoring case. */
static int runs(const char *pid, const char *name)
{
    char path[64], exe[4096], cmdline[8192];
    ssize_t length;
    size_t size, i;
    FILE *f;

    snprintf(path, sizeof path, "/proc/%s/exe", pid);
    if ((length = readlink(path, exe, sizeof exe - 1)) < 0)
        return 0;
    exe[length] = 0;
    if (strcasecmp(base_name(exe), name) == 0)
        return 1;
    if (strncmp(base_name(exe), "mono", 4) != 0)
        return 0;
    /* the assembly is the first argument of mono that is not an option */
    snprintf(path, sizeof path, "/proc/%s/cmdline", pid);
    if (!(f = fopen(path, "r")))
        return 0;
    size = fread(cmdline, 1, sizeof cmdline - 1, f);
    fclose(f);
    cmdline[size] = 0;
    for (i = strlen(cmdline) + 1; i < size; i += strlen(cmdline + i) + 1)
        if (cmdline[i] != '-')
            return strcasecmp(base_name(cmdline + i), name) == 0;
    return 0;
}

/* Ends the running processes of the program process (UTF-16, as CharSet.Unicode passes it);
   returns how many were ended. */
int KillProcess(const uint16_t *process)
{
    char name[256];
    size_t i;
    DIR *d;
    struct dirent *e;
    int killed = 0;

    for (i = 0; process[i] && i < sizeof name - 1; i++)
        name[i] = process[i] < 128 ? (char)process[i] : '?';
    name[i] = 0;
    if (!(d = opendir("/proc")))
        return 0;
    while ((e = readdir(d)))
        if (isdigit((unsigned char)e->d_name[0]) && runs(e->d_name, name) && kill(atoi(e->d_name), SIGKILL) == 0)
            killed++;
    closedir(d);
    return killed;
}
