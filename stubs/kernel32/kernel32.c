/*
 * Stand-in for two calls of Windows' kernel32.dll, GetPrivateProfileStringW and
 * WritePrivateProfileStringW, as ConsolePPUpdate's Class_Ini P/Invokes them (UTF-16 strings).
 * Built off Windows as libkernel32.so, so that DllImport("kernel32") finds it. The INI file is
 * read and written as UTF-8 text; section and key names match case-insensitively.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar16;

static char *to_utf8(const wchar16 *s)
{
    if (!s)
        return NULL;
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *p++ = (char)c;
        } else if (c < 0x800) {
            *p++ = (char)(0xC0 | c >> 6);
            *p++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *p++ = (char)(0xE0 | c >> 12);
            *p++ = (char)(0x80 | (c >> 6 & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else {
            *p++ = (char)(0xF0 | c >> 18);
            *p++ = (char)(0x80 | (c >> 12 & 0x3F));
            *p++ = (char)(0x80 | (c >> 6 & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

/* Copies UTF-8 text of length len into a UTF-16 buffer of size units; returns the units written. */
static int from_utf8(const char *s, size_t len, wchar16 *buf, int size)
{
    int n = 0;
    const unsigned char *p = (const unsigned char *)s, *end = p + len;
    while (p < end && n < size - 1) {
        uint32_t c = *p++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
            c &= 0x3F >> extra;
        while (extra-- > 0 && p < end)
            c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 > size - 1)
                break;
            c -= 0x10000;
            buf[n++] = (wchar16)(0xD800 + (c >> 10));
            buf[n++] = (wchar16)(0xDC00 + (c & 0x3FF));
        } else {
            buf[n++] = (wchar16)c;
        }
    }
    if (size > 0)
        buf[n] = 0;
    return n;
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return calloc(1, 1);
    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *data = malloc(len + 1);
    len = (long)fread(data, 1, len, f);
    data[len] = 0;
    fclose(f);
    if (len >= 3 && memcmp(data, "\xEF\xBB\xBF", 3) == 0)
        memmove(data, data + 3, len - 2);
    return data;
}

/* Trims [*b, *e) of blanks and line ends. */
static void trim(const char **b, const char **e)
{
    while (*b < *e && strchr(" \t\r", **b))
        (*b)++;
    while (*e > *b && strchr(" \t\r", (*e)[-1]))
        (*e)--;
}

static int same(const char *b, const char *e, const char *name)
{
    return (size_t)(e - b) == strlen(name) && strncasecmp(b, name, e - b) == 0;
}

/* One line of the file, classified. */
struct line {
    const char *start, *end;       /* the whole line, without its '\n' */
    const char *name, *name_end;   /* section name or key */
    const char *value, *value_end; /* key's value */
    int is_section;
};

static int next_line(const char **cursor, struct line *l)
{
    const char *p = *cursor;
    if (!*p)
        return 0;
    const char *nl = strchr(p, '\n');
    l->start = p;
    l->end = nl ? nl : p + strlen(p);
    *cursor = nl ? nl + 1 : l->end;
    const char *b = l->start, *e = l->end;
    trim(&b, &e);
    l->is_section = 0;
    l->name = l->name_end = l->value = l->value_end = NULL;
    const char *close = b < e && *b == '[' ? memchr(b, ']', e - b) : NULL;
    const char *eq = b < e && *b != ';' ? memchr(b, '=', e - b) : NULL;
    if (close) {
        l->is_section = 1;
        l->name = b + 1;
        l->name_end = close;
        trim(&l->name, &l->name_end);
    } else if (eq) {
        l->name = b;
        l->name_end = eq;
        trim(&l->name, &l->name_end);
        l->value = eq + 1;
        l->value_end = e;
        trim(&l->value, &l->value_end);
    }
    return 1;
}

int GetPrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *def,
                             wchar16 *ret, int size, const wchar16 *path)
{
    char *sec = to_utf8(section), *k = to_utf8(key), *file = to_utf8(path);
    char *data = read_file(file);
    const char *cursor = data;
    struct line l;
    int in_section = 0, n = -1;
    while (sec && k && next_line(&cursor, &l)) {
        if (l.is_section)
            in_section = same(l.name, l.name_end, sec);
        else if (in_section && l.name && same(l.name, l.name_end, k)) {
            n = from_utf8(l.value, l.value_end - l.value, ret, size);
            break;
        }
    }
    if (n < 0) {
        char *d = to_utf8(def);
        n = from_utf8(d ? d : "", d ? strlen(d) : 0, ret, size);
        free(d);
    }
    free(sec), free(k), free(file), free(data);
    return n;
}

/* Sets key=val in section; a null val removes the key, a null key the whole section. */
int64_t WritePrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *val,
                                   const wchar16 *path)
{
    char *sec = to_utf8(section), *k = to_utf8(key), *v = to_utf8(val), *file = to_utf8(path);
    if (!sec || !file) {
        free(sec), free(k), free(v), free(file);
        return 0;
    }
    char *data = read_file(file);
    size_t extra = strlen(sec) + (k ? strlen(k) : 0) + (v ? strlen(v) : 0) + 8;
    char *out = malloc(strlen(data) + extra), *o = out;
    const char *cursor = data;
    struct line l;
    int in_section = 0, found_section = 0, done = 0;
    while (next_line(&cursor, &l)) {
        if (l.is_section) {
            if (in_section && !done && k && v)
                o += sprintf(o, "%s=%s\n", k, v), done = 1;
            in_section = same(l.name, l.name_end, sec);
            found_section |= in_section;
            if (in_section && !k)
                continue;
        } else if (in_section && (!k || (l.name && same(l.name, l.name_end, k)))) {
            if (k && v && !done)
                o += sprintf(o, "%s=%s\n", k, v);
            done = 1;
            continue;
        }
        memcpy(o, l.start, l.end - l.start);
        o += l.end - l.start;
        *o++ = '\n';
    }
    if (k && v && !done)
        o += found_section ? sprintf(o, "%s=%s\n", k, v) : sprintf(o, "[%s]\n%s=%s\n", sec, k, v);
    FILE *f = fopen(file, "wb");
    int ok = f && fwrite(out, 1, o - out, f) == (size_t)(o - out);
    if (f)
        fclose(f);
    free(sec), free(k), free(v), free(file), free(data), free(out);
    return ok;
}
