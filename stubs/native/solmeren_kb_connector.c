/*
 * Stand-in for solmeren_kb_connector.dll, the native connector of the АВС
 * estimating system (its knowledge base and its windows).  Mono loads it as
 * libsolmeren_kb_connector.so from the plug-in's folder.
 *
 * Entry points, as the C# code declares them (CharSet.Unicode):
 *   SOLMEREN_GET_BIM_PARAM      ABCKBConnector.cs    АВС window "choose estimate items"
 *   SOLMEREN_GET_WBS_BIM_PARAM  WBSConnector.cs      АВС window "choose work types"
 *   SOLMEREN_TRANSLATE_PARAM    ToNewFormat.cs       old 'RVT_' key -> new format
 *   SET_LINK_BY_PARENT_ID       PropSOLMEREN.cs      link elements under a section
 *   SOLMEREN_SHOW_SAVE_DIALOG   ExportAlias.cs       АВС save window
 *   SOLMEREN_BIM_HELP_OPEN_WEB  Help.cs              open АВС's web page
 *
 * The windows answer with what a setting gives (an environment variable naming
 * a UTF-8 file) and answer "cancelled" when none is set:
 *   SOLMEREN_KB_ANSWER    items picked in the estimate-item window
 *   SOLMEREN_WBS_ANSWER   items picked in the work-type window
 *   SOLMEREN_SAVE_ANSWER  first line: the path chosen in the save window
 *   SOLMEREN_WEB_URL      the page SOLMEREN_BIM_HELP_OPEN_WEB opens
 *
 * Answer file of the two item windows: every non-blank line holds one or more
 * picked items separated by '?' (a leading '?' is allowed, so a stored АВС
 * string can be pasted).  An item is
 *     code*name                 -> composed as  ?code*name*#<ID>#@
 *     text                      -> composed as  ?text*text*#<ID>#@
 *     code*name*#key#@          -> used as is (also "code*name#key#@", "…#key#")
 *     code*name*#arm#@          -> one record per rebar id of listArm:
 *                                  ?code*name*#arm_<rebarId>#@   (estimate window)
 * where <ID> is the "ID" field of the element JSON the window is opened with.
 * The window returns 0 and the records concatenated in file order; a file
 * without any item counts as cancelled (-1).  SOLMEREN_GET_BIM_PARAM hands
 * the estimate-structure XML back unchanged ("" when none was given).
 *
 * SOLMEREN_TRANSLATE_PARAM gets "Name=Value" lines, then "\n?" and one
 * old-format record; it resolves every 'RVT_<name>[.N|.-N|.[coefficient]]'
 * from those lines and returns "?<code>*<name>" without the record's
 * "*#key#@" (ToNewFormat.cs appends "*#<layer>#@" or "*" itself).
 *
 * SET_LINK_BY_PARENT_ID edits the structure XML as
 * text (the rest of it is kept byte for byte): sections are Item elements
 * with an ID attribute, links are Links/Item elements with a Value attribute
 * "<elementId>" or "<elementId>+…".
 *
 * Marshalling under Mono on Linux: LPWStr arguments arrive as UTF-16
 * (uint16_t*); returned strings are read with Marshal.PtrToStringAuto, i.e. as
 * UTF-8, so they are malloc'd UTF-8 (the caller never frees them); bool
 * results, bool arguments and out bool are 4-byte ints.
 *
 * Build: gcc -shared -fPIC -O2 -o libsolmeren_kb_connector.so solmeren_kb_connector.c
 */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define LOG_PREFIX "[solmeren_kb_connector] "
#define DEFAULT_WEB_URL "https://abc.example/products"

/* ------------------------------------------------------------------------- */
/* Growable string                                                            */
/* ------------------------------------------------------------------------- */

typedef struct {
    char *p;
    size_t n;
    size_t cap;
} sbuf;

static void sb_reserve(sbuf *b, size_t extra)
{
    if (b->n + extra + 1 > b->cap) {
        size_t cap = b->cap ? b->cap : 64;
        while (b->n + extra + 1 > cap)
            cap *= 2;
        char *np = (char *)realloc(b->p, cap);
        if (np == NULL) {
            fputs(LOG_PREFIX "out of memory\n", stderr);
            abort();
        }
        b->p = np;
        b->cap = cap;
    }
}

static void sb_addn(sbuf *b, const char *s, size_t len)
{
    sb_reserve(b, len);
    if (len)
        memcpy(b->p + b->n, s, len);
    b->n += len;
    b->p[b->n] = '\0';
}

static void sb_add(sbuf *b, const char *s) { sb_addn(b, s, strlen(s)); }

static void sb_addc(sbuf *b, char c) { sb_addn(b, &c, 1); }

/* Hands the buffer over as a malloc'd NUL-terminated string. */
static char *sb_take(sbuf *b)
{
    if (b->p == NULL) {
        sb_reserve(b, 0);
        b->p[0] = '\0';
    }
    char *r = b->p;
    b->p = NULL;
    b->n = b->cap = 0;
    return r;
}

static void sb_free(sbuf *b)
{
    free(b->p);
    b->p = NULL;
    b->n = b->cap = 0;
}

static char *xstrndup(const char *s, size_t n)
{
    char *r = (char *)malloc(n + 1);
    if (r == NULL) {
        fputs(LOG_PREFIX "out of memory\n", stderr);
        abort();
    }
    memcpy(r, s, n);
    r[n] = '\0';
    return r;
}

static char *xstrdup(const char *s) { return xstrndup(s, strlen(s)); }

/* ------------------------------------------------------------------------- */
/* UTF-16 <-> UTF-8                                                           */
/* ------------------------------------------------------------------------- */

static void utf8_put(sbuf *b, uint32_t cp)
{
    char t[4];
    if (cp < 0x80) {
        t[0] = (char)cp;
        sb_addn(b, t, 1);
    } else if (cp < 0x800) {
        t[0] = (char)(0xC0 | (cp >> 6));
        t[1] = (char)(0x80 | (cp & 0x3F));
        sb_addn(b, t, 2);
    } else if (cp < 0x10000) {
        t[0] = (char)(0xE0 | (cp >> 12));
        t[1] = (char)(0x80 | ((cp >> 6) & 0x3F));
        t[2] = (char)(0x80 | (cp & 0x3F));
        sb_addn(b, t, 3);
    } else {
        t[0] = (char)(0xF0 | (cp >> 18));
        t[1] = (char)(0x80 | ((cp >> 12) & 0x3F));
        t[2] = (char)(0x80 | ((cp >> 6) & 0x3F));
        t[3] = (char)(0x80 | (cp & 0x3F));
        sb_addn(b, t, 4);
    }
}

/* NUL-terminated UTF-16 -> malloc'd UTF-8; NULL stays NULL.  Surrogate pairs
 * are joined; a lone surrogate becomes U+FFFD. */
static char *u16_to_u8(const uint16_t *s)
{
    if (s == NULL)
        return NULL;
    sbuf b = {0};
    sb_reserve(&b, 0);
    b.p[0] = '\0';
    for (size_t i = 0; s[i] != 0; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c <= 0xDBFF) {
            uint32_t d = s[i + 1];
            if (d >= 0xDC00 && d <= 0xDFFF) {
                c = 0x10000 + ((c - 0xD800) << 10) + (d - 0xDC00);
                i++;
            } else {
                c = 0xFFFD;
            }
        } else if (c >= 0xDC00 && c <= 0xDFFF) {
            c = 0xFFFD;
        }
        utf8_put(&b, c);
    }
    return sb_take(&b);
}

/* Decodes one UTF-8 code point at s (len bytes available); returns its byte
 * length (at least 1) and stores the code point (U+FFFD when invalid). */
static size_t utf8_next(const char *s, size_t len, uint32_t *cp)
{
    const unsigned char *u = (const unsigned char *)s;
    if (len == 0) {
        *cp = 0;
        return 0;
    }
    if (u[0] < 0x80) {
        *cp = u[0];
        return 1;
    }
    size_t n;
    uint32_t c;
    if ((u[0] & 0xE0) == 0xC0) {
        n = 2;
        c = u[0] & 0x1F;
    } else if ((u[0] & 0xF0) == 0xE0) {
        n = 3;
        c = u[0] & 0x0F;
    } else if ((u[0] & 0xF8) == 0xF0) {
        n = 4;
        c = u[0] & 0x07;
    } else {
        *cp = 0xFFFD;
        return 1;
    }
    if (n > len) {
        *cp = 0xFFFD;
        return 1;
    }
    for (size_t i = 1; i < n; i++) {
        if ((u[i] & 0xC0) != 0x80) {
            *cp = 0xFFFD;
            return 1;
        }
        c = (c << 6) | (u[i] & 0x3F);
    }
    *cp = c;
    return n;
}

/* Lower case for ASCII and Russian letters (enough for the АВС keywords). */
static uint32_t lower_cp(uint32_t c)
{
    if (c >= 'A' && c <= 'Z')
        return c + 32;
    if (c >= 0x0410 && c <= 0x042F)
        return c + 0x20;
    if (c >= 0x0400 && c <= 0x040F)
        return c + 0x50;
    return c;
}

static int utf8_ieq(const char *a, size_t alen, const char *b)
{
    size_t blen = strlen(b), i = 0, j = 0;
    while (i < alen && j < blen) {
        uint32_t ca, cb;
        i += utf8_next(a + i, alen - i, &ca);
        j += utf8_next(b + j, blen - j, &cb);
        if (lower_cp(ca) != lower_cp(cb))
            return 0;
    }
    return i == alen && j == blen;
}

/* ------------------------------------------------------------------------- */
/* Small text helpers                                                         */
/* ------------------------------------------------------------------------- */

static int is_ws(char c) { return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f' || c == '\v'; }

/* Trims [*s, *s+*len) in place. */
static void trim_span(const char **s, size_t *len)
{
    while (*len && is_ws(**s))
        (*s)++, (*len)--;
    while (*len && is_ws((*s)[*len - 1]))
        (*len)--;
}

static int span_eq(const char *a, size_t alen, const char *b, size_t blen)
{
    return alen == blen && memcmp(a, b, alen) == 0;
}

static const char *memfind(const char *h, size_t hlen, const char *n)
{
    size_t nlen = strlen(n);
    if (nlen == 0)
        return h;
    for (size_t i = 0; i + nlen <= hlen; i++)
        if (memcmp(h + i, n, nlen) == 0)
            return h + i;
    return NULL;
}

/* Reads a whole file; strips a UTF-8 BOM.  NULL if it cannot be read. */
static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (f == NULL)
        return NULL;
    sbuf b = {0};
    char tmp[4096];
    size_t got;
    while ((got = fread(tmp, 1, sizeof tmp, f)) > 0)
        sb_addn(&b, tmp, got);
    int err = ferror(f);
    fclose(f);
    if (err) {
        sb_free(&b);
        return NULL;
    }
    char *s = sb_take(&b);
    if ((unsigned char)s[0] == 0xEF && (unsigned char)s[1] == 0xBB && (unsigned char)s[2] == 0xBF)
        memmove(s, s + 3, strlen(s + 3) + 1);
    return s;
}

/* The file named by an environment variable, or NULL (variable unset/empty or
 * file unreadable: the window was cancelled). */
static char *read_answer(const char *var)
{
    const char *path = getenv(var);
    if (path == NULL || path[0] == '\0')
        return NULL;
    char *s = read_file(path);
    if (s == NULL)
        fprintf(stderr, LOG_PREFIX "%s: cannot read \"%s\"; treated as cancelled\n", var, path);
    return s;
}

/* ------------------------------------------------------------------------- */
/* Element JSON: the top-level "ID" field                                     */
/* ------------------------------------------------------------------------- */

typedef struct {
    const char *s;
    size_t i, n;
} jcur;

static void j_ws(jcur *j)
{
    while (j->i < j->n && is_ws(j->s[j->i]))
        j->i++;
}

static int hexval(char c)
{
    if (c >= '0' && c <= '9')
        return c - '0';
    if (c >= 'a' && c <= 'f')
        return c - 'a' + 10;
    if (c >= 'A' && c <= 'F')
        return c - 'A' + 10;
    return -1;
}

/* Parses a JSON string at the cursor; stores the decoded text in out (if
 * not NULL).  Returns 0 on a syntax error. */
static int j_string(jcur *j, sbuf *out)
{
    if (j->i >= j->n || j->s[j->i] != '"')
        return 0;
    j->i++;
    while (j->i < j->n) {
        char c = j->s[j->i++];
        if (c == '"')
            return 1;
        if (c != '\\') {
            if (out)
                sb_addc(out, c);
            continue;
        }
        if (j->i >= j->n)
            return 0;
        c = j->s[j->i++];
        uint32_t cp;
        switch (c) {
        case 'b': cp = 8; break;
        case 'f': cp = 12; break;
        case 'n': cp = 10; break;
        case 'r': cp = 13; break;
        case 't': cp = 9; break;
        case 'u': {
            if (j->i + 4 > j->n)
                return 0;
            cp = 0;
            for (int k = 0; k < 4; k++) {
                int h = hexval(j->s[j->i++]);
                if (h < 0)
                    return 0;
                cp = cp * 16 + (uint32_t)h;
            }
            if (cp >= 0xD800 && cp <= 0xDBFF && j->i + 6 <= j->n && j->s[j->i] == '\\' && j->s[j->i + 1] == 'u') {
                uint32_t lo = 0;
                int ok = 1;
                for (int k = 0; k < 4; k++) {
                    int h = hexval(j->s[j->i + 2 + k]);
                    if (h < 0)
                        ok = 0;
                    lo = lo * 16 + (uint32_t)(h < 0 ? 0 : h);
                }
                if (ok && lo >= 0xDC00 && lo <= 0xDFFF) {
                    cp = 0x10000 + ((cp - 0xD800) << 10) + (lo - 0xDC00);
                    j->i += 6;
                }
            }
            if (cp >= 0xD800 && cp <= 0xDFFF)
                cp = 0xFFFD;
            break;
        }
        default: cp = (unsigned char)c; break;
        }
        if (out)
            utf8_put(out, cp);
    }
    return 0;
}

/* Skips any JSON value; for a scalar, stores its text in out (if not NULL). */
static int j_value(jcur *j, sbuf *out, int depth)
{
    j_ws(j);
    if (j->i >= j->n || depth > 200)
        return 0;
    char c = j->s[j->i];
    if (c == '"')
        return j_string(j, out);
    if (c == '{' || c == '[') {
        char close = c == '{' ? '}' : ']';
        j->i++;
        j_ws(j);
        if (j->i < j->n && j->s[j->i] == close) {
            j->i++;
            return 1;
        }
        for (;;) {
            if (c == '{') {
                j_ws(j);
                if (!j_string(j, NULL))
                    return 0;
                j_ws(j);
                if (j->i >= j->n || j->s[j->i] != ':')
                    return 0;
                j->i++;
            }
            if (!j_value(j, NULL, depth + 1))
                return 0;
            j_ws(j);
            if (j->i >= j->n)
                return 0;
            if (j->s[j->i] == ',') {
                j->i++;
                continue;
            }
            if (j->s[j->i] == close) {
                j->i++;
                return 1;
            }
            return 0;
        }
    }
    size_t st = j->i;
    while (j->i < j->n && !is_ws(j->s[j->i]) && j->s[j->i] != ',' && j->s[j->i] != '}' && j->s[j->i] != ']')
        j->i++;
    if (j->i == st)
        return 0;
    if (out)
        sb_addn(out, j->s + st, j->i - st);
    return 1;
}

/* The value of the top-level "ID" field of a JSON object, malloc'd; NULL when
 * there is none (or the JSON is not an object). */
static char *json_top_id(const char *json)
{
    if (json == NULL)
        return NULL;
    jcur j = {json, 0, strlen(json)};
    if (j.n >= 3 && (unsigned char)json[0] == 0xEF && (unsigned char)json[1] == 0xBB && (unsigned char)json[2] == 0xBF)
        j.i = 3;
    j_ws(&j);
    if (j.i >= j.n || json[j.i] != '{')
        return NULL;
    j.i++;
    j_ws(&j);
    if (j.i < j.n && json[j.i] == '}')
        return NULL;
    for (;;) {
        sbuf key = {0};
        j_ws(&j);
        if (!j_string(&j, &key)) {
            sb_free(&key);
            return NULL;
        }
        j_ws(&j);
        if (j.i >= j.n || json[j.i] != ':') {
            sb_free(&key);
            return NULL;
        }
        j.i++;
        int is_id = key.p != NULL && strcmp(key.p, "ID") == 0;
        sb_free(&key);
        sbuf val = {0};
        j_ws(&j);
        int scalar = j.i < j.n && json[j.i] != '{' && json[j.i] != '[';
        if (!j_value(&j, is_id && scalar ? &val : NULL, 0)) {
            sb_free(&val);
            return NULL;
        }
        if (is_id && scalar) {
            char *r = val.p ? sb_take(&val) : xstrdup("");
            const char *t = r;
            size_t tl = strlen(r);
            trim_span(&t, &tl);
            if (tl == 0 || span_eq(t, tl, "null", 4)) {
                free(r);
                return NULL;
            }
            char *id = xstrndup(t, tl);
            free(r);
            return id;
        }
        j_ws(&j);
        if (j.i < j.n && json[j.i] == ',') {
            j.i++;
            continue;
        }
        return NULL;
    }
}

/* ------------------------------------------------------------------------- */
/* The item windows (estimate items, work types)                              */
/* ------------------------------------------------------------------------- */

/* Appends "?" + record for one picked item [s, s+len) (already trimmed). */
static int compose_item(sbuf *out, const char *s, size_t len, const char *elem_id, const char *list_arm)
{
    /* An explicit key: "...#key#@" or "...#key#". */
    size_t end = len;
    if (end && s[end - 1] == '@')
        end--;
    if (end >= 2 && s[end - 1] == '#') {
        size_t open = end - 1;
        while (open > 0 && s[open - 1] != '#')
            open--;
        if (open > 0) {
            size_t hash = open - 1; /* the key's opening '#' */
            const char *key = s + open;
            size_t klen = end - 1 - open;
            size_t blen = hash; /* body before '#', without its '*' */
            while (blen && s[blen - 1] == '*')
                blen--;
            const char *body = s;
            trim_span(&body, &blen);
            if (blen == 0) {
                fprintf(stderr, LOG_PREFIX "answer item \"%.*s\" has a key but no text; skipped\n", (int)len, s);
                return 1;
            }
            if (span_eq(key, klen, "arm", 3) || span_eq(key, klen, "arm_", 4)) {
                /* One record per rebar id the window was opened with. */
                int any = 0;
                const char *a = list_arm ? list_arm : "";
                while (*a) {
                    while (*a == ';' || *a == ',' || is_ws(*a))
                        a++;
                    const char *st = a;
                    while (*a && *a != ';' && *a != ',' && !is_ws(*a))
                        a++;
                    if (a > st) {
                        sb_addc(out, '?');
                        sb_addn(out, body, blen);
                        sb_add(out, "*#arm_");
                        sb_addn(out, st, (size_t)(a - st));
                        sb_add(out, "#@");
                        any = 1;
                    }
                }
                if (!any)
                    fprintf(stderr, LOG_PREFIX "answer item \"%.*s\": the element has no rebars; skipped\n", (int)len, s);
                return 1;
            }
            sb_addc(out, '?');
            sb_addn(out, body, blen);
            sb_add(out, "*#");
            sb_addn(out, key, klen);
            sb_add(out, "#@");
            return 1;
        }
    }
    /* "code*name" or just "text": the key is the element's ID. */
    if (elem_id == NULL) {
        fprintf(stderr, LOG_PREFIX "the element JSON has no \"ID\"; cannot compose \"%.*s\"\n", (int)len, s);
        return 0;
    }
    size_t blen = len;
    while (blen && s[blen - 1] == '*')
        blen--;
    const char *body = s;
    trim_span(&body, &blen);
    if (blen == 0)
        return 1;
    sb_addc(out, '?');
    sb_addn(out, body, blen);
    if (memchr(body, '*', blen) == NULL) {
        /* Only a text: it is both the code and the shown name. */
        sb_addc(out, '*');
        sb_addn(out, body, blen);
    }
    sb_add(out, "*#");
    sb_add(out, elem_id);
    sb_add(out, "#@");
    return 1;
}

/* Builds the window's answer from the answer file; NULL = cancelled. */
static char *item_window_answer(const char *var, const char *json, const char *list_arm)
{
    char *text = read_answer(var);
    if (text == NULL)
        return NULL;
    char *elem_id = json_top_id(json);
    sbuf out = {0};
    int items = 0, ok = 1;
    const char *p = text;
    while (*p && ok) {
        const char *ls = p;
        while (*p && *p != '\n')
            p++;
        const char *le = p;
        if (*p)
            p++;
        /* items of the line, separated by '?' */
        const char *q = ls;
        while (q < le && ok) {
            const char *is = q;
            while (q < le && *q != '?')
                q++;
            const char *it = is;
            size_t il = (size_t)(q - is);
            if (q < le)
                q++;
            trim_span(&it, &il);
            if (il == 0)
                continue;
            size_t before = out.n;
            ok = compose_item(&out, it, il, elem_id, list_arm);
            if (out.n != before)
                items++;
        }
    }
    free(text);
    free(elem_id);
    if (!ok || items == 0) {
        if (ok)
            fprintf(stderr, LOG_PREFIX "%s: the answer holds no item; treated as cancelled\n", var);
        sb_free(&out);
        return NULL;
    }
    return sb_take(&out);
}

int SOLMEREN_GET_BIM_PARAM(const uint16_t *path, const uint16_t *InputParam, const uint16_t *smetSection,
                           int InputeType, const uint16_t *listArm, char **OutputP, char **outSmetStr, int32_t *s)
{
    (void)path;
    (void)InputeType;
    char *json = u16_to_u8(InputParam);
    char *arm = u16_to_u8(listArm);
    char *answer = item_window_answer("SOLMEREN_KB_ANSWER", json, arm);
    free(json);
    free(arm);
    if (s)
        *s = 1; /* the knowledge base is present */
    if (answer == NULL) {
        if (OutputP)
            *OutputP = xstrdup("");
        if (outSmetStr)
            *outSmetStr = xstrdup("");
        return -1;
    }
    if (OutputP)
        *OutputP = answer;
    else
        free(answer);
    if (outSmetStr) {
        char *smet = u16_to_u8(smetSection);
        *outSmetStr = smet ? smet : xstrdup("");
    }
    return 0;
}

int SOLMEREN_GET_WBS_BIM_PARAM(const uint16_t *path, const uint16_t *InputParam, int InputeType, char **OutputP)
{
    (void)path;
    (void)InputeType;
    char *json = u16_to_u8(InputParam);
    char *answer = item_window_answer("SOLMEREN_WBS_ANSWER", json, NULL);
    free(json);
    if (answer == NULL) {
        if (OutputP)
            *OutputP = xstrdup("");
        return -1;
    }
    if (OutputP)
        *OutputP = answer;
    else
        free(answer);
    return 0;
}

/* ------------------------------------------------------------------------- */
/* Numbers (own parser/formatter: independent of the process locale)          */
/* ------------------------------------------------------------------------- */

/* Parses a whole span as a decimal number ('.' or ',' as separator). */
static int parse_number(const char *s, size_t len, double *out)
{
    trim_span(&s, &len);
    size_t i = 0;
    int neg = 0, digits = 0;
    double v = 0;
    if (i < len && (s[i] == '-' || s[i] == '+'))
        neg = s[i++] == '-';
    while (i < len && s[i] >= '0' && s[i] <= '9')
        v = v * 10 + (s[i++] - '0'), digits++;
    if (i < len && (s[i] == '.' || s[i] == ',')) {
        i++;
        double f = 0.1;
        while (i < len && s[i] >= '0' && s[i] <= '9')
            v += (s[i++] - '0') * f, f /= 10, digits++;
    }
    if (!digits)
        return 0;
    if (i < len && (s[i] == 'e' || s[i] == 'E')) {
        i++;
        int eneg = 0, e = 0, ed = 0;
        if (i < len && (s[i] == '-' || s[i] == '+'))
            eneg = s[i++] == '-';
        while (i < len && s[i] >= '0' && s[i] <= '9' && e < 400)
            e = e * 10 + (s[i++] - '0'), ed++;
        if (!ed)
            return 0;
        while (e--)
            v = eneg ? v / 10 : v * 10;
    }
    if (i != len)
        return 0;
    *out = neg ? -v : v;
    return 1;
}

/* Rounds to `decimals` places (negative: to tens, hundreds…) and writes the
 * number with ',' as decimal separator, as the Russian-culture values are. */
static void format_number(sbuf *out, double v, int decimals)
{
    char buf[512];
    if (decimals >= 0) {
        if (decimals > 15)
            decimals = 15;
        snprintf(buf, sizeof buf, "%.*f", decimals, v);
    } else {
        double scale = 1;
        for (int k = 0; k < -decimals && k < 15; k++)
            scale *= 10;
        char t[512];
        snprintf(t, sizeof t, "%.0f", v / scale);
        double r;
        if (!parse_number(t, strlen(t), &r))
            r = 0;
        snprintf(buf, sizeof buf, "%.0f", r * scale);
    }
    for (char *c = buf; *c; c++)
        if (*c == '.')
            *c = ',';
    if (strcmp(buf, "-0") == 0 || (buf[0] == '-' && strspn(buf + 1, "0,") == strlen(buf + 1)))
        memmove(buf, buf + 1, strlen(buf));
    sb_add(out, buf);
}

/* ------------------------------------------------------------------------- */
/* SOLMEREN_TRANSLATE_PARAM                                                   */
/* ------------------------------------------------------------------------- */

typedef struct {
    const char *name;
    size_t nlen;
    char *value; /* as АВС writes it: '***' -> '=', '.' -> ',' */
} param;

typedef struct {
    param *v;
    size_t n, cap;
} params;

static void params_free(params *ps)
{
    for (size_t i = 0; i < ps->n; i++)
        free(ps->v[i].value);
    free(ps->v);
}

/* "Name=Value" lines (the collected element parameters). */
static void params_parse(params *ps, const char *s, size_t len)
{
    size_t i = 0;
    while (i < len) {
        size_t ls = i;
        while (i < len && s[i] != '\n')
            i++;
        const char *line = s + ls;
        size_t ll = i - ls;
        if (i < len)
            i++;
        const char *eq = memchr(line, '=', ll);
        if (eq == NULL)
            continue;
        const char *name = line;
        size_t nlen = (size_t)(eq - line);
        trim_span(&name, &nlen);
        if (nlen == 0)
            continue;
        const char *val = eq + 1;
        size_t vlen = (size_t)(line + ll - val);
        trim_span(&val, &vlen);
        /* computed values carry an '&' marker ("&*" with the '*' stripped) */
        while (vlen && (val[vlen - 1] == '&' || val[vlen - 1] == '*'))
            vlen--;
        trim_span(&val, &vlen);
        int keep_dots = utf8_ieq(name, nlen, "код изделия");
        sbuf v = {0};
        for (size_t k = 0; k < vlen; k++) {
            if (k + 2 < vlen && val[k] == '*' && val[k + 1] == '*' && val[k + 2] == '*') {
                sb_addc(&v, '=');
                k += 2;
            } else if (val[k] == '.' && !keep_dots) {
                sb_addc(&v, ',');
            } else {
                sb_addc(&v, val[k]);
            }
        }
        if (ps->n == ps->cap) {
            ps->cap = ps->cap ? ps->cap * 2 : 16;
            ps->v = (param *)realloc(ps->v, ps->cap * sizeof(param));
            if (ps->v == NULL)
                abort();
        }
        ps->v[ps->n].name = name;
        ps->v[ps->n].nlen = nlen;
        ps->v[ps->n].value = v.p ? sb_take(&v) : xstrdup("");
        ps->n++;
    }
}

/* The first parameter with exactly this name. */
static const param *params_get(const params *ps, const char *name, size_t nlen)
{
    trim_span(&name, &nlen);
    for (size_t i = 0; i < ps->n; i++)
        if (span_eq(ps->v[i].name, ps->v[i].nlen, name, nlen))
            return &ps->v[i];
    return NULL;
}

/* The parameter a reference token "<name>[.suffix]" names: the longest
 * parameter name that starts the token and is followed by nothing (but
 * blanks) or by a '.' suffix. */
static const param *params_for_token(const params *ps, const char *s, size_t len)
{
    const param *best = NULL;
    for (size_t i = 0; i < ps->n; i++) {
        const param *p = &ps->v[i];
        if (p->nlen > len || memcmp(p->name, s, p->nlen) != 0 || (best != NULL && p->nlen <= best->nlen))
            continue;
        const char *r = s + p->nlen;
        size_t rl = len - p->nlen;
        trim_span(&r, &rl);
        if (rl == 0 || s[p->nlen] == '.')
            best = p;
    }
    return best;
}

/* One condition "Name<op>number" of a coefficient expression. */
static int coeff_condition(const params *ps, const char *c, size_t len)
{
    static const char *ops[] = {">=", "<=", "!=", "=", ">", "<"};
    for (size_t k = 0; k < len; k++) {
        for (int o = 0; o < 6; o++) {
            size_t ol = strlen(ops[o]);
            if (k + ol <= len && memcmp(c + k, ops[o], ol) == 0) {
                const param *p = params_get(ps, c, k);
                double a, b;
                if (p == NULL || !parse_number(p->value, strlen(p->value), &a) ||
                    !parse_number(c + k + ol, len - k - ol, &b))
                    return 0;
                switch (o) {
                case 0: return a >= b;
                case 1: return a <= b;
                case 2: return a != b;
                case 3: return a == b;
                case 4: return a > b;
                default: return a < b;
                }
            }
        }
    }
    return 0;
}

/* Coefficient expression "cond[|&]cond~value:cond~value…" (the syntax of
 * Class1.ReplaceCoeffInEstimatePropertyDouble): the value of the first
 * alternative whose conditions hold, left to right; "" when none holds. */
static void coeff_eval(const params *ps, const char *e, size_t len, sbuf *out)
{
    size_t i = 0;
    while (i < len) {
        size_t as = i;
        while (i < len && e[i] != ':')
            i++;
        const char *alt = e + as;
        size_t al = i - as;
        if (i < len)
            i++;
        const char *tilde = memchr(alt, '~', al);
        if (tilde == NULL)
            continue;
        size_t cl = (size_t)(tilde - alt);
        int result = 0, have = 0;
        char rule = 't';
        size_t k = 0;
        while (k <= cl) {
            size_t cs = k;
            while (k < cl && alt[k] != '|' && alt[k] != '&')
                k++;
            const char *cond = alt + cs;
            size_t clen = k - cs;
            trim_span(&cond, &clen);
            if (clen) {
                int r = coeff_condition(ps, cond, clen);
                if (!have || rule == 't')
                    result = r;
                else if (rule == '|')
                    result = result || r;
                else
                    result = result && r;
                have = 1;
            }
            if (k < cl)
                rule = alt[k];
            k++;
        }
        if (have && result) {
            const char *v = tilde + 1;
            size_t vl = al - cl - 1;
            trim_span(&v, &vl);
            sb_addn(out, v, vl);
            return;
        }
    }
}

/* Writes the value of a parameter reference, applying the format suffix that
 * follows the name in rest[0..rlen): ".N" rounds to N decimals, ".-N" to
 * 10^N, ".[coefficient]" chooses N (or a text appended to the value).
 * Returns how many bytes of rest the suffix used, (size_t)-1 when the
 * suffix is broken. */
static size_t put_reference(const params *ps, const param *p, const char *rest, size_t rlen, sbuf *out)
{
    const char *val = p->value;
    size_t used = 0;
    int have_dec = 0, dec = 0;
    const char *tail = NULL;
    sbuf coeff = {0};
    if (rlen >= 2 && rest[0] == '.' && rest[1] == '[') {
        const char *close = memchr(rest, ']', rlen);
        if (close == NULL)
            return (size_t)-1; /* unterminated coefficient */
        {
            coeff_eval(ps, rest + 2, (size_t)(close - rest - 2), &coeff);
            used = (size_t)(close - rest) + 1;
            if (coeff.n) {
                double d;
                size_t k = 0;
                int neg = coeff.p[0] == '-';
                k = (size_t)neg;
                while (k < coeff.n && coeff.p[k] >= '0' && coeff.p[k] <= '9')
                    k++;
                if (k == coeff.n && k > (size_t)neg && parse_number(coeff.p, coeff.n, &d)) {
                    have_dec = 1;
                    dec = (int)d;
                } else {
                    tail = coeff.p;
                }
            }
        }
    } else if (rlen >= 2 && rest[0] == '.' && ((rest[1] >= '0' && rest[1] <= '9') || rest[1] == '-')) {
        size_t k = 1;
        int neg = 0;
        if (rest[k] == '-')
            neg = 1, k++;
        int n = 0;
        while (k < rlen && rest[k] >= '0' && rest[k] <= '9') {
            if (n < 100)
                n = n * 10 + (rest[k] - '0');
            k++;
        }
        used = k;
        have_dec = 1;
        dec = neg ? -n : n; /* ".-" alone: whole numbers */
    }
    double v;
    if (have_dec && parse_number(val, strlen(val), &v))
        format_number(out, v, dec);
    else
        sb_add(out, val);
    if (tail)
        sb_add(out, tail);
    sb_free(&coeff);
    return used;
}

/* Substitutes every parameter reference "RVT<sep><name>[suffix]" of the text
 * by the parameter's value.  Returns 0 when a referenced parameter is missing
 * or has no value. */
static int substitute_refs(const params *ps, const char *s, size_t len, sbuf *out)
{
    size_t i = 0;
    while (i < len) {
        const char *r = memfind(s + i, len - i, "RVT");
        if (r == NULL) {
            sb_addn(out, s + i, len - i);
            return 1;
        }
        size_t at = (size_t)(r - s);
        sb_addn(out, s + i, at - i);
        size_t k = at + 3;
        uint32_t cp;
        k += utf8_next(s + k, len - k, &cp); /* the separator, usually '_' */
        /* the reference ends at a quote, '*', '#', or the end of the line */
        size_t te = k;
        while (te < len && s[te] != '\'' && s[te] != '*' && s[te] != '#' && s[te] != '\n' && s[te] != '\r')
            te++;
        const param *p = params_for_token(ps, s + k, te - k);
        if (p == NULL || p->value[0] == '\0') {
            /* name for the message: strip a ".N" / ".-" / ".[" suffix */
            size_t ne = te;
            for (size_t d = te; d > k; d--)
                if (s[d - 1] == '.' && d < te && ((s[d] >= '0' && s[d] <= '9') || s[d] == '-' || s[d] == '['))
                    ne = d - 1;
            fprintf(stderr, LOG_PREFIX "SOLMEREN_TRANSLATE_PARAM: parameter \"%.*s\" %s\n", (int)(ne - k), s + k,
                    p == NULL ? "not among the element's parameters" : "has no value");
            return 0;
        }
        k += p->nlen;
        size_t used = put_reference(ps, p, s + k, te - k, out);
        if (used == (size_t)-1) {
            fprintf(stderr, LOG_PREFIX "SOLMEREN_TRANSLATE_PARAM: unterminated \".[\" after \"%.*s\"\n", (int)p->nlen, p->name);
            return 0;
        }
        i = k + used;
    }
    return 1;
}

/* Input: "[\n]Name=Value\n…\n?<old record>".  Output: "?<code>*<name>", the
 * record with its references resolved and without its "*#key#@" (the callers
 * in ToNewFormat.cs append "*#<layer>#@" or "*" themselves). */
static char *translate(const char *in)
{
    const char *q = strrchr(in, '?');
    if (q == NULL)
        return NULL;
    const char *rec = q + 1;
    size_t rlen = strlen(rec);
    trim_span(&rec, &rlen);
    if (rlen == 0)
        return NULL;
    /* strip the key: "...*#key#@", "...#key#", "...@" */
    size_t end = rlen;
    if (end && rec[end - 1] == '@')
        end--;
    if (end >= 2 && rec[end - 1] == '#') {
        size_t open = end - 1;
        while (open > 0 && rec[open - 1] != '#')
            open--;
        if (open > 0)
            end = open - 1;
    }
    while (end && (rec[end - 1] == '*' || rec[end - 1] == '#' || rec[end - 1] == '@' || is_ws(rec[end - 1])))
        end--;
    if (end == 0)
        return NULL;

    params ps = {0};
    params_parse(&ps, in, (size_t)(q - in));
    sbuf body = {0};
    int ok = substitute_refs(&ps, rec, end, &body);
    params_free(&ps);
    if (!ok || body.n == 0 || memfind(body.p, body.n, "RVT") != NULL) {
        sb_free(&body);
        return NULL;
    }
    sbuf out = {0};
    sb_addc(&out, '?');
    sb_addn(&out, body.p, body.n);
    if (memchr(body.p, '*', body.n) == NULL) {
        /* no name part: the resolved text is also the shown name */
        sb_addc(&out, '*');
        sb_addn(&out, body.p, body.n);
    }
    sb_free(&body);
    return sb_take(&out);
}

int SOLMEREN_TRANSLATE_PARAM(const uint16_t *path, const uint16_t *InputParam, char **OutputP)
{
    (void)path;
    char *in = u16_to_u8(InputParam);
    char *res = in ? translate(in) : NULL;
    free(in);
    if (res == NULL) {
        if (OutputP)
            *OutputP = NULL;
        return 0;
    }
    if (OutputP)
        *OutputP = res;
    else
        free(res);
    return 1;
}

/* ------------------------------------------------------------------------- */
/* Estimate-structure XML                                                     */
/* ------------------------------------------------------------------------- */

typedef struct {
    size_t start;      /* '<' of the start tag */
    size_t stag_end;   /* just after the start tag's '>' */
    size_t etag_start; /* '<' of the end tag (== stag_end when self-closing) */
    size_t etag_end;   /* just after the end tag's '>' (== stag_end when self-closing) */
    size_t name, nlen;
    int self_closing;
    int parent; /* -1 for the root */
} xnode;

typedef struct {
    const char *s;
    size_t len;
    xnode *v;
    size_t n, cap;
} xdoc;

static int x_namechar(char c) { return !is_ws(c) && c != '/' && c != '>' && c != '=' && c != '<' && c != '\0'; }

static int x_push(xdoc *d, xnode nd)
{
    if (d->n == d->cap) {
        d->cap = d->cap ? d->cap * 2 : 64;
        d->v = (xnode *)realloc(d->v, d->cap * sizeof(xnode));
        if (d->v == NULL)
            abort();
    }
    d->v[d->n] = nd;
    return (int)d->n++;
}

/* A tolerant well-formedness parse: balanced, properly nested tags with quoted
 * attributes, one root element.  Returns 0 when the XML is malformed. */
static int x_parse(xdoc *d, const char *s)
{
    d->s = s;
    d->len = strlen(s);
    d->v = NULL;
    d->n = d->cap = 0;
    int stack[1024];
    int top = 0, roots = 0;
    size_t i = 0, len = d->len;
    if (len >= 3 && (unsigned char)s[0] == 0xEF && (unsigned char)s[1] == 0xBB && (unsigned char)s[2] == 0xBF)
        i = 3; /* BOM */
    while (i < len) {
        if (s[i] != '<') {
            if (top == 0 && !is_ws(s[i]))
                return 0; /* text outside the root */
            i++;
            continue;
        }
        const char *t = s + i;
        size_t rem = len - i;
        if (rem >= 2 && t[1] == '?') {
            const char *e = memfind(t + 2, rem - 2, "?>");
            if (e == NULL)
                return 0;
            i = (size_t)(e - s) + 2;
        } else if (rem >= 4 && memcmp(t, "<!--", 4) == 0) {
            const char *e = memfind(t + 4, rem - 4, "-->");
            if (e == NULL)
                return 0;
            i = (size_t)(e - s) + 3;
        } else if (rem >= 9 && memcmp(t, "<![CDATA[", 9) == 0) {
            if (top == 0)
                return 0;
            const char *e = memfind(t + 9, rem - 9, "]]>");
            if (e == NULL)
                return 0;
            i = (size_t)(e - s) + 3;
        } else if (rem >= 2 && t[1] == '!') {
            int br = 0;
            size_t k = i + 2;
            while (k < len && (s[k] != '>' || br > 0)) {
                if (s[k] == '[')
                    br++;
                else if (s[k] == ']')
                    br--;
                k++;
            }
            if (k >= len)
                return 0;
            i = k + 1;
        } else if (rem >= 2 && t[1] == '/') {
            size_t k = i + 2, ns = k;
            while (k < len && x_namechar(s[k]))
                k++;
            size_t nl = k - ns;
            while (k < len && is_ws(s[k]))
                k++;
            if (nl == 0 || k >= len || s[k] != '>' || top == 0)
                return 0;
            xnode *open = &d->v[stack[top - 1]];
            if (!span_eq(s + open->name, open->nlen, s + ns, nl))
                return 0;
            open->etag_start = i;
            open->etag_end = k + 1;
            top--;
            i = k + 1;
        } else {
            xnode nd;
            memset(&nd, 0, sizeof nd);
            nd.start = i;
            size_t k = i + 1;
            nd.name = k;
            while (k < len && x_namechar(s[k]))
                k++;
            nd.nlen = k - nd.name;
            if (nd.nlen == 0)
                return 0;
            for (;;) {
                while (k < len && is_ws(s[k]))
                    k++;
                if (k >= len)
                    return 0;
                if (s[k] == '>') {
                    k++;
                    break;
                }
                if (s[k] == '/') {
                    if (k + 1 >= len || s[k + 1] != '>')
                        return 0;
                    nd.self_closing = 1;
                    k += 2;
                    break;
                }
                size_t an = k;
                while (k < len && x_namechar(s[k]))
                    k++;
                if (k == an)
                    return 0;
                while (k < len && is_ws(s[k]))
                    k++;
                if (k >= len || s[k] != '=')
                    return 0;
                k++;
                while (k < len && is_ws(s[k]))
                    k++;
                if (k >= len || (s[k] != '"' && s[k] != '\''))
                    return 0;
                char qc = s[k++];
                while (k < len && s[k] != qc) {
                    if (s[k] == '<')
                        return 0;
                    k++;
                }
                if (k >= len)
                    return 0;
                k++;
            }
            nd.stag_end = k;
            nd.parent = top ? stack[top - 1] : -1;
            if (top == 0) {
                if (++roots > 1)
                    return 0;
            }
            if (nd.self_closing) {
                nd.etag_start = nd.etag_end = k;
                x_push(d, nd);
            } else {
                if (top >= (int)(sizeof stack / sizeof stack[0]))
                    return 0;
                stack[top++] = x_push(d, nd);
            }
            i = k;
        }
    }
    return top == 0 && roots == 1;
}

static int x_is(const xdoc *d, int idx, const char *name)
{
    return idx >= 0 && span_eq(d->s + d->v[idx].name, d->v[idx].nlen, name, strlen(name));
}

/* Decodes the XML entities of a span into out. */
static void x_unescape(const char *s, size_t len, sbuf *out)
{
    for (size_t i = 0; i < len; i++) {
        if (s[i] != '&') {
            sb_addc(out, s[i]);
            continue;
        }
        const char *semi = memchr(s + i, ';', len - i);
        if (semi == NULL) {
            sb_addc(out, s[i]);
            continue;
        }
        const char *e = s + i + 1;
        size_t el = (size_t)(semi - e);
        uint32_t cp = 0;
        int ok = 1;
        if (span_eq(e, el, "amp", 3))
            cp = '&';
        else if (span_eq(e, el, "lt", 2))
            cp = '<';
        else if (span_eq(e, el, "gt", 2))
            cp = '>';
        else if (span_eq(e, el, "quot", 4))
            cp = '"';
        else if (span_eq(e, el, "apos", 4))
            cp = '\'';
        else if (el >= 2 && e[0] == '#') {
            int hex = e[1] == 'x' || e[1] == 'X';
            for (size_t k = hex ? 2 : 1; k < el; k++) {
                int h = hex ? hexval(e[k]) : (e[k] >= '0' && e[k] <= '9' ? e[k] - '0' : -1);
                if (h < 0 || cp > 0x10FFFF) {
                    ok = 0;
                    break;
                }
                cp = cp * (hex ? 16 : 10) + (uint32_t)h;
            }
            if (el == (size_t)(hex ? 2 : 1))
                ok = 0;
        } else
            ok = 0;
        if (!ok) {
            sb_addc(out, s[i]);
            continue;
        }
        utf8_put(out, cp);
        i = (size_t)(semi - s);
    }
}

/* The decoded value of an attribute of a node's start tag, malloc'd; NULL
 * when absent. */
static char *x_attr(const xdoc *d, int idx, const char *attr)
{
    const xnode *nd = &d->v[idx];
    const char *s = d->s;
    size_t k = nd->name + nd->nlen, end = nd->stag_end, alen = strlen(attr);
    while (k < end) {
        while (k < end && is_ws(s[k]))
            k++;
        if (k >= end || s[k] == '/' || s[k] == '>')
            break;
        size_t an = k;
        while (k < end && x_namechar(s[k]))
            k++;
        size_t anl = k - an;
        while (k < end && s[k] != '"' && s[k] != '\'')
            k++;
        if (k >= end)
            break;
        char qc = s[k++];
        size_t vs = k;
        while (k < end && s[k] != qc)
            k++;
        if (span_eq(s + an, anl, attr, alen)) {
            sbuf v = {0};
            x_unescape(s + vs, k - vs, &v);
            return v.p ? sb_take(&v) : xstrdup("");
        }
        k++;
    }
    return NULL;
}

static void x_escape_attr(const char *s, sbuf *out)
{
    for (; *s; s++) {
        switch (*s) {
        case '&': sb_add(out, "&amp;"); break;
        case '<': sb_add(out, "&lt;"); break;
        case '>': sb_add(out, "&gt;"); break;
        case '"': sb_add(out, "&quot;"); break;
        default: sb_addc(out, *s); break;
        }
    }
}

/* Ids separated by ';', ',' or whitespace; duplicates dropped. */
typedef struct {
    char **v;
    size_t n;
} idlist;

static void ids_parse(idlist *l, const char *s)
{
    l->v = NULL;
    l->n = 0;
    if (s == NULL)
        return;
    size_t cap = 0;
    while (*s) {
        while (*s == ';' || *s == ',' || is_ws(*s))
            s++;
        const char *st = s;
        while (*s && *s != ';' && *s != ',' && !is_ws(*s))
            s++;
        if (s == st)
            continue;
        size_t len = (size_t)(s - st);
        int dup = 0;
        for (size_t i = 0; i < l->n; i++)
            if (span_eq(l->v[i], strlen(l->v[i]), st, len))
                dup = 1;
        if (dup)
            continue;
        if (l->n == cap) {
            cap = cap ? cap * 2 : 16;
            l->v = (char **)realloc(l->v, cap * sizeof(char *));
            if (l->v == NULL)
                abort();
        }
        l->v[l->n++] = xstrndup(st, len);
    }
}

static void ids_free(idlist *l)
{
    for (size_t i = 0; i < l->n; i++)
        free(l->v[i]);
    free(l->v);
}

/* A link's element id: its Value up to the first '+' ("<id>" or "<id>+…"). */
static int link_matches(const char *value, const char *id)
{
    const char *v = value;
    const char *plus = strchr(v, '+');
    size_t vl = plus ? (size_t)(plus - v) : strlen(v);
    trim_span(&v, &vl);
    return span_eq(v, vl, id, strlen(id));
}

/* Whitespace that starts the line holding position pos ("" when the line has
 * other text before pos). */
static void x_line_indent(const xdoc *d, size_t pos, const char **ind, size_t *len)
{
    size_t b = pos;
    while (b > 0 && (d->s[b - 1] == ' ' || d->s[b - 1] == '\t'))
        b--;
    if (b > 0 && d->s[b - 1] != '\n') {
        *ind = d->s + pos;
        *len = 0;
        return;
    }
    *ind = d->s + b;
    *len = pos - b;
}

/* Start of the whitespace run that ends at pos. */
static size_t x_ws_before(const xdoc *d, size_t pos, size_t floor)
{
    while (pos > floor && is_ws(d->s[pos - 1]))
        pos--;
    return pos;
}

typedef struct {
    int indented;
    const char *ind;  /* indentation of the element the text goes into */
    size_t indl;
    const char *unit; /* one indentation step */
    size_t unitl;
} xfmt;

static void x_newline(sbuf *out, const xfmt *f, int extra_steps)
{
    if (!f->indented)
        return;
    sb_addc(out, '\n');
    sb_addn(out, f->ind, f->indl);
    for (int k = 0; k < extra_steps; k++)
        sb_addn(out, f->unit, f->unitl);
}

static void x_format_for(const xdoc *d, int idx, xfmt *f)
{
    f->indented = memchr(d->s, '\n', d->len) != NULL;
    x_line_indent(d, d->v[idx].start, &f->ind, &f->indl);
    f->unit = "  ";
    f->unitl = 2;
    int par = d->v[idx].parent;
    if (par >= 0) {
        const char *pi;
        size_t pl;
        x_line_indent(d, d->v[par].start, &pi, &pl);
        if (f->indl > pl && memcmp(pi, f->ind, pl) == 0) {
            f->unit = f->ind + pl;
            f->unitl = f->indl - pl;
        }
    }
}

static void x_link_items(sbuf *out, const xfmt *f, int steps, const idlist *ids)
{
    for (size_t k = 0; k < ids->n; k++) {
        x_newline(out, f, steps);
        sb_add(out, "<Item Value=\"");
        x_escape_attr(ids->v[k], out);
        sb_add(out, "\" />");
    }
}

/* Inserts text into the content of a non-self-closing element, before its end
 * tag, keeping the closing tag on its own line in indented documents. */
static void x_insert_into(const xdoc *d, int idx, const xfmt *f, const char *ins, sbuf *out)
{
    const xnode *nd = &d->v[idx];
    size_t p0 = x_ws_before(d, nd->etag_start, nd->stag_end);
    sb_addn(out, d->s, p0);
    sb_add(out, ins);
    int ws_has_nl = memchr(d->s + p0, '\n', nd->etag_start - p0) != NULL;
    if (f->indented && !ws_has_nl) {
        x_newline(out, f, 0);
        sb_addn(out, d->s + nd->etag_start, d->len - nd->etag_start);
    } else {
        sb_addn(out, d->s + p0, d->len - p0);
    }
}

/* Rewrites a self-closing element as an open one holding `ins`. */
static void x_open_up(const xdoc *d, int idx, const xfmt *f, const char *ins, sbuf *out)
{
    const xnode *nd = &d->v[idx];
    size_t slash = nd->stag_end - 2; /* the "/>" */
    size_t tag_end = x_ws_before(d, slash, nd->start);
    sb_addn(out, d->s, tag_end);
    sb_addc(out, '>');
    sb_add(out, ins);
    x_newline(out, f, 0);
    sb_add(out, "</");
    sb_addn(out, d->s + nd->name, nd->nlen);
    sb_addc(out, '>');
    sb_addn(out, d->s + nd->stag_end, d->len - nd->stag_end);
}

static char *set_link(const char *ids_s, const char *section_id, const char *xml)
{
    if (xml == NULL || section_id == NULL)
        return NULL;
    const char *sid = section_id;
    size_t sidl = strlen(sid);
    trim_span(&sid, &sidl);
    if (sidl == 0)
        return NULL;
    xdoc d;
    if (!x_parse(&d, xml)) {
        fputs(LOG_PREFIX "SET_LINK_BY_PARENT_ID: malformed XML\n", stderr);
        free(d.v);
        return NULL;
    }
    int sec = -1;
    for (size_t i = 0; i < d.n && sec < 0; i++) {
        if (!x_is(&d, (int)i, "Item") || x_is(&d, d.v[i].parent, "Links"))
            continue;
        char *idv = x_attr(&d, (int)i, "ID");
        if (idv != NULL) {
            const char *t = idv;
            size_t tl = strlen(idv);
            trim_span(&t, &tl);
            if (span_eq(t, tl, sid, sidl))
                sec = (int)i;
            free(idv);
        }
    }
    if (sec < 0) {
        fprintf(stderr, LOG_PREFIX "SET_LINK_BY_PARENT_ID: no section with ID \"%.*s\"\n", (int)sidl, sid);
        free(d.v);
        return NULL;
    }
    int links = -1;
    for (size_t i = (size_t)sec + 1; i < d.n && links < 0; i++)
        if (d.v[i].parent == sec && x_is(&d, (int)i, "Links"))
            links = (int)i;

    idlist all, add = {0};
    ids_parse(&all, ids_s);
    size_t cap = 0;
    for (size_t k = 0; k < all.n; k++) {
        int linked = 0;
        for (size_t i = (size_t)(links < 0 ? 0 : links + 1); links >= 0 && i < d.n && !linked; i++) {
            if (d.v[i].parent != links || !x_is(&d, (int)i, "Item"))
                continue;
            char *v = x_attr(&d, (int)i, "Value");
            if (v != NULL && link_matches(v, all.v[k]))
                linked = 1;
            free(v);
        }
        if (linked)
            continue;
        if (add.n == cap) {
            cap = cap ? cap * 2 : 16;
            add.v = (char **)realloc(add.v, cap * sizeof(char *));
            if (add.v == NULL)
                abort();
        }
        add.v[add.n++] = xstrdup(all.v[k]);
    }
    ids_free(&all);

    sbuf out = {0};
    if (add.n == 0) {
        sb_add(&out, xml);
    } else if (links >= 0) {
        xfmt f;
        x_format_for(&d, links, &f);
        sbuf ins = {0};
        x_link_items(&ins, &f, 1, &add);
        if (d.v[links].self_closing)
            x_open_up(&d, links, &f, ins.p, &out);
        else
            x_insert_into(&d, links, &f, ins.p, &out);
        sb_free(&ins);
    } else {
        xfmt f;
        x_format_for(&d, sec, &f);
        sbuf ins = {0};
        x_newline(&ins, &f, 1);
        sb_add(&ins, "<Links>");
        x_link_items(&ins, &f, 2, &add);
        x_newline(&ins, &f, 1);
        sb_add(&ins, "</Links>");
        if (d.v[sec].self_closing)
            x_open_up(&d, sec, &f, ins.p, &out);
        else
            x_insert_into(&d, sec, &f, ins.p, &out);
        sb_free(&ins);
    }
    ids_free(&add);
    free(d.v);
    return sb_take(&out);
}

int SET_LINK_BY_PARENT_ID(const uint16_t *InputIDs, const uint16_t *ID, const uint16_t *xml, char **OutputXM)
{
    char *ids = u16_to_u8(InputIDs);
    char *sid = u16_to_u8(ID);
    char *x = u16_to_u8(xml);
    char *res = set_link(ids, sid, x);
    free(ids);
    free(sid);
    free(x);
    if (OutputXM)
        *OutputXM = res;
    else
        free(res);
    return res != NULL;
}

/* ------------------------------------------------------------------------- */
/* Save window, web page                                                      */
/* ------------------------------------------------------------------------- */

int SOLMEREN_SHOW_SAVE_DIALOG(const uint16_t *ext, char **path)
{
    if (path)
        *path = NULL;
    char *text = read_answer("SOLMEREN_SAVE_ANSWER");
    if (text == NULL)
        return 0;
    const char *line = text;
    size_t ll = strcspn(text, "\n");
    trim_span(&line, &ll);
    if (ll == 0) {
        fputs(LOG_PREFIX "SOLMEREN_SAVE_ANSWER: no path in the answer; treated as cancelled\n", stderr);
        free(text);
        return 0;
    }
    sbuf out = {0};
    sb_addn(&out, line, ll);
    free(text);
    /* add the extension when the chosen file name has none */
    const char *base = out.p;
    for (const char *c = out.p; *c; c++)
        if (*c == '/' || *c == '\\')
            base = c + 1;
    const char *dot = strrchr(base, '.');
    char *e = u16_to_u8(ext);
    if ((dot == NULL || dot == base) && e != NULL) {
        const char *ee = e;
        while (*ee == '.')
            ee++;
        if (*ee) {
            sb_addc(&out, '.');
            sb_add(&out, ee);
        }
    }
    free(e);
    char *res = sb_take(&out);
    if (path)
        *path = res;
    else
        free(res);
    return 1;
}

void SOLMEREN_BIM_HELP_OPEN_WEB(void)
{
    const char *url = getenv("SOLMEREN_WEB_URL");
    if (url == NULL || url[0] == '\0')
        url = DEFAULT_WEB_URL;
    /* xdg-open '<url>' with the URL single-quoted for the shell */
    sbuf cmd = {0};
    sb_add(&cmd, "xdg-open '");
    for (const char *c = url; *c; c++) {
        if (*c == '\'')
            sb_add(&cmd, "'\\''");
        else
            sb_addc(&cmd, *c);
    }
    sb_addc(&cmd, '\'');
    fflush(stdout);
    int rc = system(cmd.p);
    if (rc != 0)
        fprintf(stderr, LOG_PREFIX "\"%s\" returned %d\n", cmd.p, rc);
    sb_free(&cmd);
}
