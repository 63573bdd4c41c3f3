/*
 * Stand-in for the Windows library kernel32, built as libkernel32.so so that Mono finds it for
 * XNetAPI's DllImport("kernel32"). It holds the one call the library makes:
 * GetPrivateProfileString, which reads a value from an ini file as Windows does.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = 0;
    return s;
}

/*
 * Finds key under [section] of the ini file at path (a backslash is a separator; section and key
 * names are case-insensitive) and copies its value, or else the default (empty when NULL), into
 * buffer, cut to size-1 bytes and a zero. Returns the count copied without the zero.
 */
int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buffer, int size, const char *path)
{
    char file[4096], line[4096], *name, *p;
    const char *value = def ? def : "";
    int in_section = 0, count;
    FILE *f;

    if (size <= 0)
        return 0;
    snprintf(file, sizeof file, "%s", path);
    for (p = file; *p; p++)
        if (*p == '\\')
            *p = '/';

    f = fopen(file, "r");
    while (f && fgets(line, sizeof line, f)) {
        name = trim(line);
        if (*name == '[') {
            if ((p = strchr(name, ']')) != NULL)
                *p = 0;
            in_section = strcasecmp(trim(name + 1), section) == 0;
        } else if (in_section && (p = strchr(name, '=')) != NULL) {
            *p = 0;
            if (strcasecmp(trim(name), key) == 0) {
                value = trim(p + 1);
                break;
            }
        }
    }

    count = (int)strlen(value);
    if (count > size - 1)
        count = size - 1;
    memcpy(buffer, value, count);
    buffer[count] = 0;
    if (f)
        fclose(f);
    return count;
}
