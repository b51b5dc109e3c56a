/*
 * Stand-in for Windows' window manager (User32) on machines without it: Mono loads it as
 * libUser32.so / libuser32.so for [DllImport("User32")] and [DllImport("user32.dll")].
 * A window made by CreateWindowEx is a file in a folder shared by all processes of the user,
 * holding its class and title, so FindWindow in another process finds it by title. A window
 * lives until its process ends. All windows are top-level and a new one goes on top, so a higher
 * handle stands higher in the z-order. ShowWindow only reports whether the window exists.
 */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>

#define NAME_MAX_LEN 512

static void window_folder(char *path, size_t size)
{
    const char *tmp = getenv("TMPDIR");
    snprintf(path, size, "%s/user32-windows-%d", tmp && *tmp ? tmp : "/tmp", (int)getuid());
    mkdir(path, 0700);
}

/* Reads the window file of a handle: its process, class and title. */
static int read_window(uintptr_t handle, int *pid, char *cls, char *title)
{
    char folder[NAME_MAX_LEN], path[NAME_MAX_LEN + 32];
    window_folder(folder, sizeof folder);
    snprintf(path, sizeof path, "%s/%lu", folder, (unsigned long)handle);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    int ok = fscanf(f, "%d\n", pid) == 1
        && fgets(cls, NAME_MAX_LEN, f) != NULL
        && fgets(title, NAME_MAX_LEN, f) != NULL;
    fclose(f);
    if (!ok) return 0;
    cls[strcspn(cls, "\n")] = 0;
    title[strcspn(title, "\n")] = 0;
    if (kill(*pid, 0) != 0 && errno == ESRCH) {
        unlink(path);
        return 0;
    }
    return 1;
}

void *CreateWindowEx(unsigned int exStyle, const char *className, const char *windowName, unsigned int style,
                     int x, int y, int width, int height, void *parent, void *menu, void *instance, void *param)
{
    char folder[NAME_MAX_LEN], path[NAME_MAX_LEN + 32];
    window_folder(folder, sizeof folder);
    snprintf(path, sizeof path, "%s/.next", folder);
    int counter = open(path, O_RDWR | O_CREAT, 0600);
    if (counter < 0) return NULL;
    flock(counter, LOCK_EX);
    char buffer[32] = {0};
    ssize_t n = pread(counter, buffer, sizeof buffer - 1, 0);
    unsigned long handle = (n > 0 ? strtoul(buffer, NULL, 10) : 0) + 1;
    snprintf(buffer, sizeof buffer, "%lu\n", handle);
    ftruncate(counter, 0);
    pwrite(counter, buffer, strlen(buffer), 0);
    flock(counter, LOCK_UN);
    close(counter);

    snprintf(path, sizeof path, "%s/%lu", folder, handle);
    FILE *f = fopen(path, "w");
    if (!f) return NULL;
    fprintf(f, "%d\n%s\n%s\n", (int)getpid(), className ? className : "", windowName ? windowName : "");
    fclose(f);
    return (void *)(uintptr_t)handle;
}

/* The top-most live window below 'after' (0: from the top) whose class and title match; a NULL
 * argument matches any. */
static uintptr_t find_below(uintptr_t after, const char *className, const char *windowName)
{
    char folder[NAME_MAX_LEN], cls[NAME_MAX_LEN], title[NAME_MAX_LEN];
    window_folder(folder, sizeof folder);
    DIR *dir = opendir(folder);
    if (!dir) return NULL;
    uintptr_t found = 0;
    struct dirent *entry;
    while ((entry = readdir(dir)) != NULL) {
        char *end;
        unsigned long handle = strtoul(entry->d_name, &end, 10);
        int pid;
        if (*end || handle == 0 || !read_window(handle, &pid, cls, title)) continue;
        if (className && strcmp(className, cls) != 0) continue;
        if (windowName && strcmp(windowName, title) != 0) continue;
        if (after && handle >= after) continue;
        if (handle > found) found = handle;
    }
    closedir(dir);
    return found;
}

void *FindWindow(const char *className, const char *windowName)
{
    return (void *)find_below(0, className, windowName);
}

/* The parent is not looked at: every window here is top-level. */
void *FindWindowEx(void *parent, void *childAfter, const char *className, const char *windowName)
{
    return (void *)find_below((uintptr_t)childAfter, className, windowName);
}

int ShowWindow(void *window, int command)
{
    int pid;
    char cls[NAME_MAX_LEN], title[NAME_MAX_LEN];
    return read_window((uintptr_t)window, &pid, cls, title);
}

static int copy_out(const char *text, char *buffer, int max)
{
    if (!buffer || max <= 0) return 0;
    strncpy(buffer, text, max - 1);
    buffer[max - 1] = 0;
    return (int)strlen(buffer);
}

int GetClassName(void *window, char *buffer, int max)
{
    int pid;
    char cls[NAME_MAX_LEN], title[NAME_MAX_LEN];
    return read_window((uintptr_t)window, &pid, cls, title) ? copy_out(cls, buffer, max) : copy_out("", buffer, max);
}

int GetWindowText(void *window, char *buffer, int max)
{
    int pid;
    char cls[NAME_MAX_LEN], title[NAME_MAX_LEN];
    return read_window((uintptr_t)window, &pid, cls, title) ? copy_out(title, buffer, max) : copy_out("", buffer, max);
}
