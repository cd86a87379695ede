/*
 * Stand-in for the Windows DLLs that MainForm calls through P/Invoke (user32, kernel32, shell32).
 * Built as libuser32.so, libkernel32.so and libshell32.so so that Mono finds each DLL by its name.
 * It does the real work where Linux has it: one id per window-message name, and the volume serial
 * and label of the file system under a path. PostMessage and SHChangeNotify have nobody to tell here.
 */
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>

#define MAX_MESSAGES 256
static char message_names[MAX_MESSAGES][256];
static int message_count = 0;

/* user32: registered messages take ids from 0xC000 up, the same id for the same name. */
int RegisterWindowMessage(const char *name)
{
    for (int i = 0; i < message_count; i++)
        if (strcmp(message_names[i], name) == 0) return 0xC000 + i;
    if (message_count == MAX_MESSAGES) return 0;
    snprintf(message_names[message_count], sizeof message_names[0], "%s", name);
    return 0xC000 + message_count++;
}

int PostMessage(void *hwnd, unsigned msg, void *wparam, void *lparam)
{
    return 1;
}

/* kernel32: the serial is the file system id under the path (its device number where that is 0). */
int GetVolumeInformation(const char *root, char *volume_name, int volume_name_size, unsigned *serial,
                         unsigned *max_component_length, unsigned *flags, char *fs_name, int fs_name_size)
{
    struct statvfs vfs;
    struct stat st;
    if (statvfs(root, &vfs) != 0 || stat(root, &st) != 0) return 0;
    unsigned long long id = vfs.f_fsid ? vfs.f_fsid : (unsigned long long)st.st_dev;
    *serial = (unsigned)(id ^ (id >> 32));
    *max_component_length = (unsigned)vfs.f_namemax;
    *flags = 0;
    if (volume_name && volume_name_size > 0) volume_name[0] = 0;
    if (fs_name && fs_name_size > 0) fs_name[0] = 0;
    return 1;
}

/* kernel32: Linux has no volume GUIDs, so no name is found. */
int GetVolumeNameForVolumeMountPoint(const char *mount_point, char *volume_name, unsigned size)
{
    return 0;
}

/* shell32 */
void SHChangeNotify(unsigned event_id, unsigned flags, const char *item1, const char *item2)
{
}
