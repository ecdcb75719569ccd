/*
 * Stand-in for the Windows API under Mono: the few kernel32, user32, shell32, winspool.drv and
 * credui.dll functions that the library's P/Invoke classes call, mapped to this library by
 * taltaTro.Hurricane.InterOp.dll.config. It is not the Windows API; it only lets the library's
 * code run on Linux.
 *   Drive letters: symbolic links "x:" in the folder named by DOSDEVICES_DIR.
 *   File icons:    blank libgdiplus images, 16x16 (small) or 32x32 (large).
 *   Printers:      the subfolders of the folder named by WINSPOOL_DIR; a document is a file there.
 *   Credentials:   user name and password, one line each, from the file named by CREDUI_INPUT
 *                  or else from standard input.
 */
#include <ctype.h>
#include <errno.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define DRIVE_NO_ROOT_DIR 1
#define DRIVE_FIXED 3
#define DDD_REMOVE_DEFINITION 0x2
#define DDD_EXACT_MATCH_ON_REMOVE 0x4
#define SHGFI_ICON 0x100
#define SHGFI_SMALLICON 0x1
#define ERROR_INVALID_PRINTER_NAME 1801
#define ERROR_CANCELLED 1223

/* ---- kernel32: drive letters ---- */

static int drive_link(const char *device, char *link)
{
    const char *dir = getenv("DOSDEVICES_DIR");
    if (dir == NULL || device == NULL || !isalpha((unsigned char)device[0]))
        return 0;
    snprintf(link, PATH_MAX, "%s/%c:", dir, tolower((unsigned char)device[0]));
    return 1;
}

unsigned int GetDriveType(const char *root)
{
    char link[PATH_MAX];
    struct stat st;
    return drive_link(root, link) && lstat(link, &st) == 0 ? DRIVE_FIXED : DRIVE_NO_ROOT_DIR;
}

int DefineDosDevice(int flags, const char *device, const char *target)
{
    char link[PATH_MAX], current[PATH_MAX];
    if (!drive_link(device, link))
        return 0;
    if (target != NULL && (strncmp(target, "/?\?/", 4) == 0 || strncmp(target, "\\?\?\\", 4) == 0))
        target += 4;

    if (!(flags & DDD_REMOVE_DEFINITION))
        return target != NULL && symlink(target, link) == 0;

    if (flags & DDD_EXACT_MATCH_ON_REMOVE) {
        ssize_t length = readlink(link, current, sizeof current - 1);
        if (length < 0)
            return 0;
        current[length] = '\0';
        if (target == NULL || strcmp(current, target) != 0)
            return 0;
    }
    return unlink(link) == 0;
}

/* ---- user32 and shell32: file icons ---- */

typedef struct {
    uint32_t GdiplusVersion;
    void *DebugEventCallback;
    int SuppressBackgroundThread;
    int SuppressExternalCodecs;
} GdiplusStartupInput;

int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);
int GdipDisposeImage(void *image);

#define PixelFormat32bppARGB 0x0026200A
#define MAX_ICONS 256

typedef struct {
    void *hIcon;
    int32_t iIcon;
    uint32_t dwAttributes;
    char szDisplayName[260];
    char szTypeName[80];
} SHFILEINFO;

static void *icons[MAX_ICONS];

intptr_t SHGetFileInfo(const char *path, uint32_t attributes, SHFILEINFO *info, uint32_t size, uint32_t flags)
{
    static uintptr_t token;
    int side = (flags & SHGFI_SMALLICON) ? 16 : 32;
    void *bitmap = NULL;
    int slot;

    if (!(flags & SHGFI_ICON) || info == NULL || size < sizeof(SHFILEINFO))
        return 0;
    if (token == 0) {
        GdiplusStartupInput input = { 1, NULL, 0, 0 };
        if (GdiplusStartup(&token, &input, NULL) != 0)
            return 0;
    }
    for (slot = 0; slot < MAX_ICONS && icons[slot] != NULL; slot++)
        ;
    if (slot == MAX_ICONS || GdipCreateBitmapFromScan0(side, side, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
        return 0;

    icons[slot] = bitmap;
    info->hIcon = bitmap;
    info->iIcon = 0;
    return 1;
}

int DestroyIcon(void *handle)
{
    int slot;
    for (slot = 0; slot < MAX_ICONS; slot++) {
        if (handle != NULL && icons[slot] == handle) {
            GdipDisposeImage(handle);
            icons[slot] = NULL;
            return 1;
        }
    }
    return 0;
}

void SHChangeNotify(uint32_t eventId, uint32_t flags, void *item1, void *item2)
{
    fprintf(stderr, "SHChangeNotify event 0x%08x flags 0x%04x\n", eventId, flags);
}

/* ---- winspool.drv: raw printing ---- */

typedef struct {
    char *pDocName;
    char *pOutputFile;
    char *pDatatype;
} DOC_INFO_1;

typedef struct {
    char folder[PATH_MAX];
    FILE *document;
} Printer;

int OpenPrinter(const char *name, Printer **handle, void *defaults)
{
    const char *dir = getenv("WINSPOOL_DIR");
    char folder[PATH_MAX];
    struct stat st;

    if (dir == NULL || name == NULL || snprintf(folder, sizeof folder, "%s/%s", dir, name) >= (int)sizeof folder
        || stat(folder, &st) != 0 || !S_ISDIR(st.st_mode)) {
        errno = ERROR_INVALID_PRINTER_NAME;
        return 0;
    }
    *handle = calloc(1, sizeof(Printer));
    strcpy((*handle)->folder, folder);
    return 1;
}

uint32_t StartDocPrinter(Printer *printer, uint32_t level, DOC_INFO_1 *info)
{
    char path[2 * PATH_MAX];
    if (printer == NULL || printer->document != NULL || level != 1 || info == NULL || info->pDocName == NULL)
        return 0;
    snprintf(path, sizeof path, "%s/%s", printer->folder, info->pDocName);
    printer->document = fopen(path, "wb");
    return printer->document != NULL;
}

int StartPagePrinter(Printer *printer)
{
    return printer != NULL && printer->document != NULL;
}

int WritePrinter(Printer *printer, const void *bytes, uint32_t count, uint32_t *written)
{
    if (printer == NULL || printer->document == NULL)
        return 0;
    *written = (uint32_t)fwrite(bytes, 1, count, printer->document);
    return *written == count;
}

int EndPagePrinter(Printer *printer)
{
    return StartPagePrinter(printer);
}

int EndDocPrinter(Printer *printer)
{
    int closed;
    if (printer == NULL || printer->document == NULL)
        return 0;
    closed = fclose(printer->document) == 0;
    printer->document = NULL;
    return closed;
}

int ClosePrinter(Printer *printer)
{
    if (printer == NULL)
        return 0;
    if (printer->document != NULL)
        fclose(printer->document);
    free(printer);
    return 1;
}

/* ---- credui.dll: credential prompt ---- */

static int read_line(FILE *input, char *buffer, int length)
{
    char line[1024];
    if (fgets(line, sizeof line, input) == NULL)
        return 0;
    line[strcspn(line, "\r\n")] = '\0';
    snprintf(buffer, length, "%s", line);
    return 1;
}

uint32_t CredUIPromptForCredentials(void *info, const char *target, void *reserved, int authError,
    char *userName, int userNameLength, char *password, int passwordLength, int *save, int flags)
{
    const char *path = getenv("CREDUI_INPUT");
    FILE *input = path != NULL ? fopen(path, "r") : stdin;
    int gotUserName;

    if (input == NULL)
        return ERROR_CANCELLED;
    gotUserName = read_line(input, userName, userNameLength) && userName[0] != '\0';
    if (gotUserName && !read_line(input, password, passwordLength))
        password[0] = '\0';
    if (input != stdin)
        fclose(input);
    return gotUserName ? 0 : ERROR_CANCELLED;
}
