/* Stand-in for the settings-file part of Windows' kernel32.dll on a host without Windows:
   GetPrivateProfileString and WritePrivateProfileString on an INI file (sections, keys, values),
   as IniFile calls them. Backslashes in the file's path are read as '/'. */
#include "wide.h"
#include <ctype.h>
#include <strings.h>

/* Where section app and its key lie in text: value_start..value_end is the key's value (-1 when the
   key is missing); section_end is where a new key goes (-1 when the section is missing). */
struct place { long value_start, value_end, section_end; };

static struct place find(const char *text, const char *app, const char *key)
{
    struct place at = { -1, -1, -1 };
    long n = strlen(text), pos = 0;
    int inside = 0;
    while (pos < n) {
        long a = pos, b = pos, next;
        while (b < n && text[b] != '\n')
            b++;
        next = b < n ? b + 1 : n;
        while (a < b && isspace((unsigned char)text[a]))
            a++;
        while (b > a && isspace((unsigned char)text[b - 1]))
            b--;
        if (a < b && text[a] == '[') {
            const char *close = memchr(text + a, ']', b - a);
            if (inside)
                break;
            inside = close && close - (text + a + 1) == (long)strlen(app) && !strncasecmp(text + a + 1, app, strlen(app));
            if (inside)
                at.section_end = next;
        } else if (inside && a < b) {
            const char *eq = memchr(text + a, '=', b - a);
            long k = eq ? eq - text : a;
            at.section_end = next;
            while (k > a && isspace((unsigned char)text[k - 1]))
                k--;
            if (eq && k - a == (long)strlen(key) && !strncasecmp(text + a, key, k - a)) {
                at.value_start = eq - text + 1;
                while (at.value_start < b && isspace((unsigned char)text[at.value_start]))
                    at.value_start++;
                at.value_end = b;
                break;
            }
        }
        pos = next;
    }
    return at;
}

/* The file's whole text, or NULL when it can't be read; the caller frees it. */
static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    char *text;
    long size;
    if (f == NULL)
        return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    rewind(f);
    text = malloc(size + 1);
    text[fread(text, 1, size, f)] = 0;
    fclose(f);
    return text;
}

static char *unix_path(const wchar16 *file)
{
    char *path = to_utf8(file);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    return path;
}

int GetPrivateProfileStringW(const wchar16 *app, const wchar16 *key, const wchar16 *def,
                             wchar16 *returned, int size, const wchar16 *file)
{
    char *path = unix_path(file), *text = read_file(path);
    char *app8 = to_utf8(app), *key8 = to_utf8(key), *value = to_utf8(def ? def : (const wchar16 *)u"");
    int n;
    if (text) {
        struct place at = find(text, app8, key8);
        if (at.value_start >= 0) {
            free(value);
            value = strndup(text + at.value_start, at.value_end - at.value_start);
        }
    }
    n = from_utf8(value, returned, size);
    free(path), free(text), free(app8), free(key8), free(value);
    return n;
}

int WritePrivateProfileStringW(const wchar16 *app, const wchar16 *key, const wchar16 *string,
                               const wchar16 *file)
{
    char *path = unix_path(file), *text = read_file(path);
    char *app8 = to_utf8(app), *key8 = to_utf8(key), *value = to_utf8(string), *line;
    struct place at;
    long from, to;
    FILE *f;
    if (text == NULL)
        text = strdup("");
    at = find(text, app8, key8);
    line = malloc(strlen(app8) + strlen(key8) + strlen(value) + 16);
    if (at.value_start >= 0) {
        from = at.value_start, to = at.value_end;
        strcpy(line, value);
    } else if (at.section_end >= 0) {
        from = to = at.section_end;
        sprintf(line, "%s=%s\r\n", key8, value);
    } else {
        from = to = strlen(text);
        sprintf(line, "[%s]\r\n%s=%s\r\n", app8, key8, value);
    }
    f = fopen(path, "wb");
    if (f) {
        fwrite(text, 1, from, f);
        if (at.value_start < 0 && from > 0 && text[from - 1] != '\n')
            fputs("\r\n", f);
        fputs(line, f);
        fputs(text + to, f);
        fclose(f);
    }
    free(path), free(text), free(app8), free(key8), free(value), free(line);
    return f != NULL;
}
