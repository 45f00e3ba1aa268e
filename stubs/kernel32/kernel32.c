/*
 * Stand-in for the two Windows kernel32 INI functions that 008 (RagIniFile) calls through P/Invoke, for Linux:
 * GetPrivateProfileStringW and WritePrivateProfileStringW under their plain names, UTF-16 strings as .NET passes
 * them with CharSet.Unicode. Windows' rules: section and key names match case-insensitively, names and values are
 * trimmed, one pair of surrounding quotes is taken off a value, lines starting with ';' are comments, the first
 * matching section and key count, a value longer than the buffer is cut. Files are read as UTF-8 (or UTF-16LE with
 * its BOM) and written back in the same form.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar;
typedef struct { wchar *s; size_t n; } line_t;
typedef struct { line_t *l; size_t n, cap; int utf16, crlf; } ini_t;

static size_t wlen(const wchar *s) { size_t n = 0; while (s[n]) n++; return n; }

static wchar lower(wchar c)
{
    if ((c >= 'A' && c <= 'Z') || (c >= 0xC0 && c <= 0xDE && c != 0xD7)) return c + 32;
    return c;
}

static int space(wchar c) { return c == ' ' || c == '\t' || c == '\r' || c == '\v' || c == '\f'; }

static void trim(const wchar **s, size_t *n)
{
    while (*n && space(**s)) { (*s)++; (*n)--; }
    while (*n && space((*s)[*n - 1])) (*n)--;
}

static int same(const wchar *a, size_t an, const wchar *b, size_t bn)
{
    if (an != bn) return 0;
    for (size_t i = 0; i < an; i++) if (lower(a[i]) != lower(b[i])) return 0;
    return 1;
}

/* UTF-16 path to a UTF-8 C string */
static char *utf8(const wchar *w)
{
    size_t n = wlen(w), o = 0;
    char *s = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) s[o++] = (char)c;
        else if (c < 0x800) { s[o++] = 0xC0 | (c >> 6); s[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { s[o++] = 0xE0 | (c >> 12); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
        else { s[o++] = 0xF0 | (c >> 18); s[o++] = 0x80 | ((c >> 12) & 0x3F); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
    }
    s[o] = 0;
    return s;
}

static void add_line(ini_t *ini, const wchar *s, size_t n)
{
    if (ini->n == ini->cap) { ini->cap = ini->cap ? ini->cap * 2 : 32; ini->l = realloc(ini->l, ini->cap * sizeof(line_t)); }
    ini->l[ini->n].s = malloc((n + 1) * sizeof(wchar));
    memcpy(ini->l[ini->n].s, s, n * sizeof(wchar));
    ini->l[ini->n++].n = n;
}

static void insert_line(ini_t *ini, size_t at, const wchar *s, size_t n)
{
    add_line(ini, s, n);
    line_t l = ini->l[ini->n - 1];
    memmove(ini->l + at + 1, ini->l + at, (ini->n - 1 - at) * sizeof(line_t));
    ini->l[at] = l;
}

static void remove_line(ini_t *ini, size_t at)
{
    free(ini->l[at].s);
    memmove(ini->l + at, ini->l + at + 1, (ini->n - at - 1) * sizeof(line_t));
    ini->n--;
}

static void free_ini(ini_t *ini)
{
    for (size_t i = 0; i < ini->n; i++) free(ini->l[i].s);
    free(ini->l);
}

/* reads the file into lines; 0 if it can't be opened */
static int load(const wchar *path, ini_t *ini)
{
    memset(ini, 0, sizeof *ini);
    char *p = utf8(path);
    FILE *f = fopen(p, "rb");
    free(p);
    if (!f) return 0;
    size_t cap = 4096, n = 0, r;
    unsigned char *b = malloc(cap);
    while ((r = fread(b + n, 1, cap - n, f)) > 0) { n += r; if (n == cap) b = realloc(b, cap *= 2); }
    fclose(f);

    wchar *w = malloc((n + 1) * sizeof(wchar));
    size_t m = 0, i = 0;
    if (n >= 2 && b[0] == 0xFF && b[1] == 0xFE) {
        ini->utf16 = 1;
        for (i = 2; i + 1 < n; i += 2) w[m++] = b[i] | (b[i + 1] << 8);
    } else {
        if (n >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) i = 3;
        while (i < n) {
            uint32_t c = b[i];
            int k = c >= 0xF0 && c < 0xF8 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
            int ok = k && i + k < n;
            for (int j = 1; ok && j <= k; j++) ok = (b[i + j] & 0xC0) == 0x80;
            if (k && ok) {
                c &= 0x3F >> k;
                for (int j = 1; j <= k; j++) c = (c << 6) | (b[i + j] & 0x3F);
                i += k + 1;
            } else i++;  /* a plain byte (ASCII, or Latin-1 where the bytes are no UTF-8) */
            if (c >= 0x10000) { c -= 0x10000; w[m++] = 0xD800 + (c >> 10); w[m++] = 0xDC00 + (c & 0x3FF); }
            else w[m++] = (wchar)c;
        }
    }
    free(b);

    size_t start = 0;
    for (i = 0; i <= m; i++) {
        if (i == m || w[i] == '\n') {
            size_t len = i - start;
            if (len && w[start + len - 1] == '\r') { len--; ini->crlf = 1; }
            if (i < m || len) add_line(ini, w + start, len);
            start = i + 1;
        }
    }
    free(w);
    return 1;
}

static int save(const wchar *path, ini_t *ini)
{
    char *p = utf8(path);
    FILE *f = fopen(p, "wb");
    free(p);
    if (!f) return 0;
    if (ini->utf16) fputs("\xFF\xFE", f);
    for (size_t i = 0; i < ini->n; i++) {
        ini->l[i].s[ini->l[i].n] = 0;
        static const wchar crlf[] = { '\r', '\n', 0 }, lf[] = { '\n', 0 };
        const wchar *end = ini->crlf ? crlf : lf;
        if (ini->utf16) {
            for (size_t j = 0; j < ini->l[i].n; j++) { fputc(ini->l[i].s[j] & 0xFF, f); fputc(ini->l[i].s[j] >> 8, f); }
            for (const wchar *e = end; *e; e++) { fputc(*e, f); fputc(0, f); }
        } else {
            char *s = utf8(ini->l[i].s);
            fputs(s, f);
            free(s);
            fputs(ini->crlf ? "\r\n" : "\n", f);
        }
    }
    return fclose(f) == 0;
}

/* the section name if the line is a section header */
static int header(const line_t *l, const wchar **name, size_t *n)
{
    const wchar *s = l->s; size_t len = l->n;
    trim(&s, &len);
    if (!len || s[0] != '[') return 0;
    size_t e = 1;
    while (e < len && s[e] != ']') e++;
    *name = s + 1; *n = e - 1;
    trim(name, n);
    return 1;
}

/* key and value if the line is an entry */
static int entry(const line_t *l, const wchar **key, size_t *kn, const wchar **val, size_t *vn)
{
    const wchar *s = l->s; size_t len = l->n;
    trim(&s, &len);
    if (!len || s[0] == ';' || s[0] == '[') return 0;
    size_t e = 0;
    while (e < len && s[e] != '=') e++;
    *key = s; *kn = e; trim(key, kn);
    *val = e < len ? s + e + 1 : s + len; *vn = e < len ? len - e - 1 : 0; trim(val, vn);
    return 1;
}

/* index of the first header line of the section, or -1 */
static long find_section(ini_t *ini, const wchar *section)
{
    const wchar *name; size_t n, sn = wlen(section);
    for (size_t i = 0; i < ini->n; i++)
        if (header(&ini->l[i], &name, &n) && same(name, n, section, sn)) return (long)i;
    return -1;
}

/* line index of the key within the section starting at sec, or -1; *end gets the section's last entry + 1 */
static long find_key(ini_t *ini, long sec, const wchar *key, size_t *end)
{
    const wchar *k, *v, *name; size_t kn, vn, n, keyn = wlen(key);
    long found = -1;
    *end = sec + 1;
    for (size_t i = sec + 1; i < ini->n && !header(&ini->l[i], &name, &n); i++) {
        if (!entry(&ini->l[i], &k, &kn, &v, &vn)) continue;
        *end = i + 1;
        if (found < 0 && same(k, kn, key, keyn)) found = (long)i;
    }
    return found;
}

static int copy_out(const wchar *s, size_t n, wchar *buf, int size)
{
    if (!buf || size <= 0) return 0;
    if (n > (size_t)size - 1) n = size - 1;
    memcpy(buf, s, n * sizeof(wchar));
    buf[n] = 0;
    return (int)n;
}

int GetPrivateProfileString(const wchar *section, const wchar *key, const wchar *dflt, wchar *buf, int size, const wchar *path)
{
    static const wchar empty[] = { 0 };
    const wchar *d = dflt ? dflt : empty; size_t dn = wlen(d);
    while (dn && space(d[dn - 1])) dn--;
    ini_t ini;
    int r = -1;
    if (section && key && load(path, &ini)) {
        long sec = find_section(&ini, section);
        size_t end;
        long at = sec < 0 ? -1 : find_key(&ini, sec, key, &end);
        if (at >= 0) {
            const wchar *k, *v; size_t kn, vn;
            entry(&ini.l[at], &k, &kn, &v, &vn);
            if (vn >= 2 && (v[0] == '"' || v[0] == '\'') && v[vn - 1] == v[0]) { v++; vn -= 2; }
            r = copy_out(v, vn, buf, size);
        }
        free_ini(&ini);
    }
    return r >= 0 ? r : copy_out(d, dn, buf, size);
}

long WritePrivateProfileString(const wchar *section, const wchar *key, const wchar *value, const wchar *path)
{
    if (!section || !path) return 0;
    ini_t ini;
    if (!load(path, &ini)) memset(&ini, 0, sizeof ini);
    long sec = find_section(&ini, section);
    size_t end = 0;
    if (!key) {  /* removes the whole section */
        if (sec >= 0) {
            const wchar *name; size_t n, i = sec + 1;
            while (i < ini.n && !header(&ini.l[i], &name, &n)) i++;
            while (i-- > (size_t)sec) remove_line(&ini, i);
        }
    } else {
        long at = sec < 0 ? -1 : find_key(&ini, sec, key, &end);
        if (!value) {  /* removes the key */
            if (at >= 0) remove_line(&ini, at);
        } else {
            size_t kn = wlen(key), vn = wlen(value);
            wchar *l = malloc((kn + vn + 3) * sizeof(wchar));
            memcpy(l, key, kn * sizeof(wchar)); l[kn] = '='; memcpy(l + kn + 1, value, vn * sizeof(wchar));
            if (at >= 0) { free(ini.l[at].s); ini.l[at].s = l; ini.l[at].n = kn + vn + 1; l = NULL; }
            else {
                if (sec < 0) {
                    size_t sn = wlen(section);
                    wchar *h = malloc((sn + 2) * sizeof(wchar));
                    h[0] = '['; memcpy(h + 1, section, sn * sizeof(wchar)); h[sn + 1] = ']';
                    add_line(&ini, h, sn + 2);
                    free(h);
                    end = ini.n;
                }
                insert_line(&ini, end, l, kn + vn + 1);
            }
            free(l);
        }
    }
    int ok = save(path, &ini);
    free_ini(&ini);
    return ok;
}
