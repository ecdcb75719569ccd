/*
 * Stand-in for the native map compiler GBSPLib.dll under Mono, mapped to this library by
 * taltaTro.Hurricane.InterOp.dll.config. It is not the map compiler: it only lets
 * GBSPLibWrapper's pipeline run. CreateBSP counts the entities and brushes of the map text and
 * keeps the text; SaveGBSPFile writes it with a short header; VisGBSPFile and LightGBSPFile
 * append a section that records their parameters; UpdateEntities appends the map's text.
 * Messages go through the caller's printf-style callbacks with pointer-sized number arguments.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define GBSP_ERROR 0
#define GBSP_OK 1
#define GBSP_CANCEL 2

typedef void (*GBSP_Message)(const char *format, ...);

typedef struct {
    GBSP_Message Error;
    GBSP_Message Printf;
} GBSP_Hook;

typedef struct {
    int32_t Verbose;
    int32_t EntityVerbose;
} BspParms;

typedef struct {
    int32_t Verbose;
    int32_t FullVis;
    int32_t SortPortals;
} VisParms;

typedef struct {
    float X, Y, Z;
} geVec3d;

typedef struct {
    int32_t Verbose;
    int32_t ExtraSamples;
    float LightScale;
    int32_t Radiosity;
    int32_t NumBounce;
    float PatchSize;
    int32_t FastPatch;
    float ReflectiveScale;
    geVec3d MinLight;
} LightParms;

typedef struct {
    int32_t VersionMajor;
    int32_t VersionMinor;
    void *GBSP_CreateBSP;
    void *GBSP_SaveGBSPFile;
    void *GBSP_FreeBSP;
    void *GBSP_VisGBSPFile;
    void *GBSP_LightGBSPFile;
    void *GBSP_Cancel;
    void *GBSP_UpdateEntities;
} GBSP_FuncHook;

static GBSP_Hook hook;
static char *kept;
static volatile int cancelRequested;

static char *read_file(const char *path)
{
    FILE *file = path != NULL ? fopen(path, "rb") : NULL;
    char *text;
    long length;

    if (file == NULL)
        return NULL;
    fseek(file, 0, SEEK_END);
    length = ftell(file);
    rewind(file);
    text = malloc(length + 1);
    text[fread(text, 1, length, file)] = '\0';
    fclose(file);
    return text;
}

static void report_error(const char *message, const char *path)
{
    char line[1024];
    snprintf(line, sizeof line, "%s: %s\n", message, path != NULL ? path : "(none)");
    hook.Error(line, (intptr_t)0);
}

static FILE *open_existing(const char *path, const char *mode)
{
    FILE *file = path != NULL ? fopen(path, "rb") : NULL;
    if (file == NULL) {
        report_error("Could not open the bsp file", path);
        return NULL;
    }
    fclose(file);
    return fopen(path, mode);
}

static int stage_result(void)
{
    return cancelRequested ? GBSP_CANCEL : GBSP_OK;
}

static int CreateBSP(const char *mapFile, BspParms *parms)
{
    int depth = 0, entities = 0, brushes = 0;
    const char *c;
    char *text;

    cancelRequested = 0;
    text = read_file(mapFile);
    if (text == NULL) {
        report_error("Could not read the map file", mapFile);
        return GBSP_ERROR;
    }
    for (c = text; *c != '\0'; c++) {
        if (*c == '{' && ++depth == 1)
            entities++;
        else if (*c == '{' && depth == 2)
            brushes++;
        else if (*c == '}' && depth > 0)
            depth--;
    }
    free(kept);
    kept = text;

    hook.Printf("Num Entities: %i\n", (intptr_t)entities);
    hook.Printf("Num Brushes: %i\n", (intptr_t)brushes);
    return stage_result();
}

static int SaveGBSPFile(const char *bspFile)
{
    FILE *file;

    cancelRequested = 0;
    if (kept == NULL) {
        report_error("No compiled bsp to save", bspFile);
        return GBSP_ERROR;
    }
    file = bspFile != NULL ? fopen(bspFile, "wb") : NULL;
    if (file == NULL) {
        report_error("Could not write the bsp file", bspFile);
        return GBSP_ERROR;
    }
    fprintf(file, "GBSP 6.0\n%s\n", kept);
    fclose(file);
    hook.Printf("Saved bsp file, %i bytes of map text\n", (intptr_t)strlen(kept));
    return stage_result();
}

static int FreeBSP(void)
{
    free(kept);
    kept = NULL;
    return GBSP_OK;
}

static int VisGBSPFile(const char *bspFile, VisParms *parms)
{
    FILE *file;

    cancelRequested = 0;
    file = open_existing(bspFile, "ab");
    if (file == NULL)
        return GBSP_ERROR;
    fprintf(file, "[vis]\nFullVis %d\nSortPortals %d\n", parms->FullVis, parms->SortPortals);
    fclose(file);
    hook.Printf("Vis: FullVis %i\n", (intptr_t)parms->FullVis);
    return stage_result();
}

static intptr_t float_slot(float value)
{
    uint32_t bits;
    memcpy(&bits, &value, sizeof bits);
    return (intptr_t)bits;
}

static int LightGBSPFile(const char *bspFile, LightParms *parms)
{
    FILE *file;

    cancelRequested = 0;
    file = open_existing(bspFile, "ab");
    if (file == NULL)
        return GBSP_ERROR;
    fprintf(file, "[light]\nMinLight %g %g %g\n", parms->MinLight.X, parms->MinLight.Y, parms->MinLight.Z);
    fclose(file);
    hook.Printf("Light: min light red %2.2f\n", (intptr_t)0, float_slot(parms->MinLight.X));
    return stage_result();
}

static int Cancel(void)
{
    cancelRequested = 1;
    hook.Printf("Cancel requested\n", (intptr_t)0);
    return 1;
}

static int UpdateEntities(const char *mapFile, const char *bspFile)
{
    char *text = read_file(mapFile);
    FILE *file = text != NULL ? open_existing(bspFile, "ab") : NULL;

    if (file == NULL) {
        free(text);
        return 0;
    }
    fprintf(file, "[entities]\n%s\n", text);
    fclose(file);
    free(text);
    return 1;
}

static GBSP_FuncHook table = {
    6, 0,
    (void *)CreateBSP, (void *)SaveGBSPFile, (void *)FreeBSP, (void *)VisGBSPFile,
    (void *)LightGBSPFile, (void *)Cancel, (void *)UpdateEntities
};

GBSP_FuncHook *GBSP_Init(GBSP_Hook *callbacks)
{
    hook = *callbacks;
    return &table;
}
