/*
 * Stand-in for the Windows API under Mono on Linux: only the functions of user32, kernel32,
 * netapi32 and wtsapi32 that the plug-ins and the popup library call. The build places this one
 * library beside each program and the tests under each of those DLL names.
 *
 * netapi32: the files open on this machine's shares are the lines `id<TAB>user<TAB>path` of the
 * text file named by NETAPI32_OPEN_FILES, read anew on each call.
 * Winamp: its window exists while the file named by WINAMP_STATE does, with the lines `status=`,
 * `pos=`, `file=` and `title=`, read anew on each call.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/uio.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>

typedef uint16_t WCHAR;

/* Converts UTF-8 to UTF-16 into out (room for max units with the terminator); returns the units. */
static size_t utf16(const char *s, size_t len, WCHAR *out, size_t max)
{
    size_t n = 0, i = 0;
    while (i < len && n + 1 < max) {
        unsigned c = (unsigned char)s[i++];
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- > 0 && i < len) c = (c << 6) | ((unsigned char)s[i++] & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 >= max) break;
            c -= 0x10000;
            out[n++] = 0xD800 | (c >> 10);
            c = 0xDC00 | (c & 0x3FF);
        }
        out[n++] = (WCHAR)c;
    }
    out[n] = 0;
    return n;
}

/* The whole text file, NUL-terminated, or NULL when it can't be read. */
static char *read_text(const char *name)
{
    FILE *f = name ? fopen(name, "rb") : NULL;
    if (!f) return NULL;
    size_t size = 0, got;
    char *text = malloc(4097);
    while ((got = fread(text + size, 1, 4096, f)) > 0) {
        size += got;
        text = realloc(text, size + 4097);
    }
    fclose(f);
    text[size] = 0;
    return text;
}

/* ---- netapi32 ---- */

typedef struct {
    int32_t fi3_id, fi3_permission, fi3_num_locks;
    WCHAR *fi3_pathname, *fi3_username;
} FILE_INFO_3;

int NetFileEnum(const WCHAR *servername, const WCHAR *basepath, const WCHAR *username, int level,
                void **bufptr, int prefmaxlen, int *entriesread, int *totalentries, void *resume)
{
    if (level != 3) return 124; /* ERROR_INVALID_LEVEL */
    char *text = read_text(getenv("NETAPI32_OPEN_FILES"));
    if (!text) return 2; /* ERROR_FILE_NOT_FOUND */
    size_t lines = 1, len = strlen(text);
    for (char *p = text; *p; p++) lines += *p == '\n';
    /* Records first, then their strings: one block that NetApiBufferFree frees. */
    FILE_INFO_3 *info = malloc(lines * sizeof(FILE_INFO_3) + (len + lines * 2) * sizeof(WCHAR));
    WCHAR *strings = (WCHAR *)(info + lines);
    int n = 0;
    for (char *line = text, *next; line && *line; line = next) {
        next = strchr(line, '\n');
        if (next) *next++ = 0;
        char *user = strchr(line, '\t'), *path = user ? strchr(user + 1, '\t') : NULL;
        if (!path) continue;
        *path++ = 0;
        user++;
        path[strcspn(path, "\r")] = 0;
        info[n].fi3_id = atoi(line);
        info[n].fi3_permission = 1;
        info[n].fi3_num_locks = 0;
        info[n].fi3_username = strings;
        strings += utf16(user, strlen(user), strings, strlen(user) + 1) + 1;
        info[n].fi3_pathname = strings;
        strings += utf16(path, strlen(path), strings, strlen(path) + 1) + 1;
        n++;
    }
    free(text);
    *bufptr = info;
    *entriesread = *totalentries = n;
    return 0;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}

/* ---- the Winamp window (user32 and kernel32) ---- */

#define WINAMP_WINDOW ((void *)0x5741)

/* The value of `key=` in the state file, or NULL without the file or the line. */
static char *winamp_value(const char *key, char *value, size_t size)
{
    char *text = read_text(getenv("WINAMP_STATE"));
    if (!text) return NULL;
    char *found = NULL;
    size_t keylen = strlen(key);
    for (char *line = text, *next; line && *line && !found; line = next) {
        next = strchr(line, '\n');
        if (next) *next++ = 0;
        if (strncmp(line, key, keylen) == 0 && line[keylen] == '=') {
            snprintf(value, size, "%.*s", (int)strcspn(line + keylen + 1, "\r"), line + keylen + 1);
            found = value;
        }
    }
    free(text);
    return found;
}

void *FindWindowEx(void *parent, void *childAfter, const char *className, void *windowTitle)
{
    const char *state = getenv("WINAMP_STATE");
    if (!state || access(state, F_OK) != 0) return NULL;
    return className && strcmp(className, "Winamp v1.x") == 0 ? WINAMP_WINDOW : NULL;
}

/* Holds the current song's path, as UTF-16, where IPC_GETPLAYLISTFILE points. */
static WCHAR playlist_file[1024];

intptr_t SendMessage(void *hWnd, unsigned message, int data, intptr_t command)
{
    char value[2048];
    if (hWnd != WINAMP_WINDOW || message != 0x0400) return 0;
    if (command == 104) /* IPC_ISPLAYING */
        return winamp_value("status", value, sizeof value) ? atoi(value) : 0;
    if (command == 125) /* IPC_GETLISTPOS */
        return winamp_value("pos", value, sizeof value) ? atoi(value) : 0;
    if (command == 214) { /* IPC_GETPLAYLISTFILE */
        if (!winamp_value("file", value, sizeof value)) return 0;
        utf16(value, strlen(value), playlist_file, sizeof playlist_file / sizeof(WCHAR));
        return (intptr_t)playlist_file;
    }
    return 0;
}

int GetWindowThreadProcessId(void *hWnd, int *processId)
{
    if (hWnd != WINAMP_WINDOW) return 0;
    *processId = getpid();
    return getpid();
}

/* Mono marshals the caller's LPTStr buffer as UTF-8 on Linux, so the caption is given as UTF-8. */
int GetWindowText(void *hWnd, char *text, int maxCount)
{
    char value[2048];
    if (maxCount <= 0) return 0;
    text[0] = 0;
    if (hWnd != WINAMP_WINDOW || !winamp_value("title", value, sizeof value)) return 0;
    snprintf(text, maxCount, "%s", value);
    return (int)strlen(text);
}

void *OpenProcess(unsigned desiredAccess, int inheritHandle, int processId)
{
    return processId > 0 ? (void *)(intptr_t)processId : NULL;
}

int ReadProcessMemory(void *process, void *address, void *buffer, int size, int *read)
{
    struct iovec local = { buffer, (size_t)size }, remote = { address, (size_t)size };
    ssize_t got = process_vm_readv((pid_t)(intptr_t)process, &local, 1, &remote, 1, 0);
    *read = got < 0 ? 0 : (int)got;
    return got >= 0;
}

int CloseHandle(void *handle)
{
    return 1;
}

/* ---- keyboard (user32) ---- */

/* A key is held (top bit set) while the X server's keyboard state on DISPLAY says so. */
short GetAsyncKeyState(int key)
{
    static Display *display;
    KeySym syms[2] = { 0, 0 };
    char keys[32];
    if (key == 'S') syms[0] = XK_s;
    else if (key == 0x5B) syms[0] = XK_Super_L; /* LWin */
    else if (key == 0x5C) syms[0] = XK_Super_R; /* RWin */
    else if (key == 0x12) { syms[0] = XK_Alt_L; syms[1] = XK_Alt_R; } /* Menu */
    if (!syms[0] || (!display && !(display = XOpenDisplay(NULL)))) return 0;
    XQueryKeymap(display, keys);
    for (int i = 0; i < 2 && syms[i]; i++) {
        KeyCode code = XKeysymToKeycode(display, syms[i]);
        if (code && (keys[code / 8] & (1 << (code % 8)))) return (short)0x8000;
    }
    return 0;
}

/* ---- windows of Mono's Windows Forms (user32) ---- */

/* Mono keeps its own visible state, so the form is shown or hidden through Control.Visible. */
int ShowWindow(void *hWnd, int cmdShow)
{
    MonoAssemblyName *name = mono_assembly_name_new("System.Windows.Forms");
    MonoAssembly *assembly = mono_assembly_loaded(name);
    mono_assembly_name_free(name);
    if (!assembly) return 0;
    MonoClass *control = mono_class_from_name(mono_assembly_get_image(assembly), "System.Windows.Forms", "Control");
    MonoObject *exc = NULL;
    void *args[1] = { &hWnd };
    MonoObject *form = mono_runtime_invoke(mono_class_get_method_from_name(control, "FromHandle", 1), NULL, args, &exc);
    if (!form || exc) return 0;
    MonoBoolean visible = cmdShow != 0;
    args[0] = &visible;
    mono_runtime_invoke(mono_class_get_method_from_name(control, "set_Visible", 1), form, args, &exc);
    return exc == NULL;
}

int SetWindowPos(void *hWnd, void *insertAfter, int x, int y, int cx, int cy, int flags)
{
    return 1;
}

/* ---- wtsapi32: no lock notice comes here ---- */

int WTSRegisterSessionNotification(void *hWnd, unsigned flags)
{
    return 1;
}

int WTSUnRegisterSessionNotification(void *hWnd)
{
    return 1;
}
