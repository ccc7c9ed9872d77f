/* Stand-in for the native DWG/DXF library (dwg.dll) used by the converter
 * (src/ConverterModule/Services/DwgDxfConverter.cs). It checks that a source
 * file looks like DWG ("AC10" magic) or DXF ("0" then "SECTION"), remembers
 * its path and size, and writes a small target file naming that source.
 * It renders and converts no geometry. Built as libdwg.so; Mono maps
 * DllImport("dwg.dll") to it. All functions return 0 on success. */
#include <stdio.h>
#include <string.h>
#include <ctype.h>

enum { DWG_OK = 0, DWG_NOT_FOUND = 1, DWG_BAD_FORMAT = 2, DWG_NOTHING_READ = 3, DWG_WRITE_FAILED = 4 };

static char last_path[4096];
static long last_size = -1;

static long file_size(FILE *f)
{
    if (fseek(f, 0, SEEK_END) != 0) return -1;
    long n = ftell(f);
    rewind(f);
    return n;
}

static void remember(const char *path, long size)
{
    strncpy(last_path, path, sizeof last_path - 1);
    last_path[sizeof last_path - 1] = '\0';
    last_size = size < 0 ? 0 : size;
}

/* Next non-blank line, trimmed, into buf; 0 at end of file. */
static int next_line(FILE *f, char *buf, size_t n)
{
    while (fgets(buf, (int)n, f)) {
        char *s = buf, *e;
        while (isspace((unsigned char)*s)) s++;
        e = s + strlen(s);
        while (e > s && isspace((unsigned char)e[-1])) e--;
        *e = '\0';
        if (*s) { memmove(buf, s, (size_t)(e - s) + 1); return 1; }
    }
    return 0;
}

int dwg_read_file(const char *path)
{
    char magic[4];
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (!f) return DWG_NOT_FOUND;
    long size = file_size(f);
    int ok = fread(magic, 1, 4, f) == 4 && memcmp(magic, "AC10", 4) == 0;
    fclose(f);
    if (!ok) return DWG_BAD_FORMAT;
    remember(path, size);
    return DWG_OK;
}

int dxf_read_file(const char *path)
{
    char line[256];
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (!f) return DWG_NOT_FOUND;
    long size = file_size(f);
    int ok = next_line(f, line, sizeof line) && strcmp(line, "0") == 0
          && next_line(f, line, sizeof line) && strcmp(line, "SECTION") == 0;
    fclose(f);
    if (!ok) return DWG_BAD_FORMAT;
    remember(path, size);
    return DWG_OK;
}

int dwg_write_file(const char *path, int version)
{
    if (last_size < 0) return DWG_NOTHING_READ;
    FILE *f = path ? fopen(path, "wb") : NULL;
    if (!f) return DWG_WRITE_FAILED;
    int ok = fprintf(f, "AC10 stand-in DWG (version %d) from %s, %ld bytes\n",
                     version, last_path, last_size) > 0;
    return (fclose(f) == 0 && ok) ? DWG_OK : DWG_WRITE_FAILED;
}

int dxf_write_file(const char *path)
{
    if (last_size < 0) return DWG_NOTHING_READ;
    FILE *f = path ? fopen(path, "wb") : NULL;
    if (!f) return DWG_WRITE_FAILED;
    int ok = fprintf(f, "0\nSECTION\n2\nHEADER\n999\nstand-in DXF from %s, %ld bytes\n"
                        "0\nENDSEC\n0\nEOF\n", last_path, last_size) > 0;
    return (fclose(f) == 0 && ok) ? DWG_OK : DWG_WRITE_FAILED;
}
