/* Stand-in for Windows' kernel32.dll (locale, location, version), built as libkernel32.so for Mono.
   Locale and country come from the LANG environment variable (e.g. fr_FR.UTF-8). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define GEOID_NOT_AVAILABLE -1
#define GEO_ISO2 4

static const char *lang(void)
{
    const char *l = getenv("LC_ALL");
    if (!l || !*l) l = getenv("LANG");
    return (l && strlen(l) >= 2 && strcmp(l, "C") && strncmp(l, "C.", 2) && strcmp(l, "POSIX")) ? l : 0;
}

uint32_t GetLastError(void) { return 0; }

/* 1 stands for the country in LANG; none set gives GEOID_NOT_AVAILABLE. */
int GetUserGeoID(int geoClass)
{
    const char *l = lang();
    return (l && strlen(l) >= 5 && l[2] == '_') ? 1 : GEOID_NOT_AVAILABLE;
}

int GetGeoInfo(int geoId, int geoType, char *data, int cchData, int langId)
{
    const char *l = lang();
    if (geoId != 1 || geoType != GEO_ISO2 || !l || cchData < 3 || strlen(l) < 5 || l[2] != '_') return 0;
    data[0] = l[3];
    data[1] = l[4];
    data[2] = 0;
    return 3;
}

/* The locale name, "fr-FR" for LANG=fr_FR.UTF-8; 0 when none is set. Mono passes CharSet.Auto
   strings as 8-bit text. */
int GetUserDefaultLocaleName(char *name, int cchName)
{
    const char *l = lang();
    int n = 0;
    if (!l) return 0;
    while (l[n] && l[n] != '.' && l[n] != '@' && n < cchName - 1) {
        name[n] = (l[n] == '_') ? '-' : l[n];
        n++;
    }
    name[n] = 0;
    return n + 1;
}

typedef struct {
    int32_t dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
    char szCSDVersion[128];
    int16_t wServicePackMajor, wServicePackMinor, wSuiteMask;
    uint8_t wProductType, wReserved;
} OSVERSIONINFOEX;

/* A workstation (product type 1) of Windows 10. */
int GetVersionEx(OSVERSIONINFOEX *info)
{
    info->dwMajorVersion = 10;
    info->dwMinorVersion = 0;
    info->dwBuildNumber = 0;
    info->dwPlatformId = 2;
    info->szCSDVersion[0] = 0;
    info->wServicePackMajor = info->wServicePackMinor = info->wSuiteMask = 0;
    info->wProductType = 1;
    return 1;
}
