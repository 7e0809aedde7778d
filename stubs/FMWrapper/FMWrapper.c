/*
 * Stand-in for FileMaker Pro's plug-in API library (FMWrapper.dll), which the plug-in's fmx files
 * and CSFMWrapper.cs call through DllImport("FMWrapper.dll"); Mono finds it as libFMWrapper.so
 * beside the program. Only the FM_* exports the plug-in's jobs reach are here, each with the
 * signature its DllImport declares (cdecl, the fmxcpt* last). Objects are plain heap structs
 * handed out as opaque pointers and, as in the plug-in's own wrappers, never freed.
 *
 * As the host does: Text holds UTF-16; Data converts between its kinds (text to number, text
 * "M/D/YYYY[ h:mm[:ss]]" to date, number and timestamp back to text, timestamps as
 * "M/D/YYYY h:mm:ss"); FixPt is a decimal (18 fraction digits kept) that SetPrecision rounds,
 * half away from zero; ExprEnv keeps the registry of the plug-ins' functions.
 * Encoding kEncoding_Native is UTF-8 here, because that is what Mono's Marshal.*Ansi use on
 * Linux; the other encodings map one byte to one character (Latin-1).
 * FM_Host_* are not the host library's: they let a program playing the host (example/FMHost,
 * the tests) look up the registry.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <strings.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct { int32_t m_vers; int32_t m_code; } fmxcpt;
enum { kNoErr = 0, kOutOfRange = 3 };

static void set_err(fmxcpt *x, int code) { if (x) x->m_code = code; }

/* ---------- Text ---------- */

typedef struct { uint16_t *s; uint32_t len, cap; } FMText;

static void text_reserve(FMText *t, uint32_t n)
{
    if (n <= t->cap) return;
    t->cap = n + 16;
    t->s = (uint16_t *)realloc(t->s, t->cap * sizeof(uint16_t));
}

static void text_push(FMText *t, uint32_t cp)
{
    if (cp >= 0x10000) {
        cp -= 0x10000;
        text_reserve(t, t->len + 2);
        t->s[t->len++] = (uint16_t)(0xD800 + (cp >> 10));
        t->s[t->len++] = (uint16_t)(0xDC00 + (cp & 0x3FF));
    } else {
        text_reserve(t, t->len + 1);
        t->s[t->len++] = (uint16_t)cp;
    }
}

static void text_set_utf8(FMText *t, const char *p)
{
    const unsigned char *s = (const unsigned char *)p;
    t->len = 0;
    while (s && *s) {
        uint32_t c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= (0x3F >> more);
        else if (c >= 0x80) c = 0xFFFD;
        while (more-- > 0 && (*s & 0xC0) == 0x80) c = (c << 6) | (*s++ & 0x3F);
        text_push(t, c);
    }
}

static void text_set_ascii(FMText *t, const char *s)
{
    t->len = 0;
    while (s && *s) text_push(t, (unsigned char)*s++);
}

static void text_copy(FMText *dst, const FMText *src)
{
    dst->len = 0;
    if (!src) return;
    text_reserve(dst, src->len);
    if (src->len) memcpy(dst->s, src->s, src->len * sizeof(uint16_t));
    dst->len = src->len;
}

/* Encodes units [pos, end) as UTF-8 (utf8 != 0) or one byte each, never past max bytes (not
 * splitting a character), and returns the byte count. */
static size_t text_encode(const FMText *t, uint32_t pos, uint32_t end, int utf8, char *out, size_t max)
{
    size_t n = 0;
    for (uint32_t i = pos; i < end; i++) {
        uint32_t c = t->s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < end && t->s[i + 1] >= 0xDC00 && t->s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (t->s[++i] - 0xDC00);
        unsigned char b[4];
        size_t k;
        if (!utf8) { b[0] = c < 0x100 ? (unsigned char)c : '?'; k = 1; }
        else if (c < 0x80) { b[0] = (unsigned char)c; k = 1; }
        else if (c < 0x800) { b[0] = 0xC0 | (c >> 6); b[1] = 0x80 | (c & 0x3F); k = 2; }
        else if (c < 0x10000) { b[0] = 0xE0 | (c >> 12); b[1] = 0x80 | ((c >> 6) & 0x3F); b[2] = 0x80 | (c & 0x3F); k = 3; }
        else { b[0] = 0xF0 | (c >> 18); b[1] = 0x80 | ((c >> 12) & 0x3F); b[2] = 0x80 | ((c >> 6) & 0x3F); b[3] = 0x80 | (c & 0x3F); k = 4; }
        if (n + k > max) break;
        if (out) memcpy(out + n, b, k);
        n += k;
    }
    return n;
}

static char *text_to_utf8(const FMText *t)
{
    size_t max = (size_t)t->len * 3 + 1;
    char *s = (char *)malloc(max);
    s[text_encode(t, 0, t->len, 1, s, max - 1)] = 0;
    return s;
}

EXPORT FMText *FM_Text_Constructor1(fmxcpt *x)
{
    set_err(x, kNoErr);
    return (FMText *)calloc(1, sizeof(FMText));
}

EXPORT void FM_Text_Assign(FMText *t, const char *s, int encoding, fmxcpt *x)
{
    set_err(x, kNoErr);
    if (!t) return;
    if (encoding == 0 || encoding == 1) text_set_utf8(t, s);
    else text_set_ascii(t, s);
}

EXPORT uint32_t FM_Text_GetSize(const FMText *t, fmxcpt *x)
{
    set_err(x, kNoErr);
    return t ? t->len : 0;
}

EXPORT void FM_Text_GetBytes(const FMText *t, char *buffer, uint32_t buffersize, uint32_t position,
                             uint32_t size, int encoding, fmxcpt *x)
{
    set_err(x, kNoErr);
    if (!buffer || buffersize == 0) return;
    size_t n = 0;
    if (t && position < t->len) {
        uint32_t end = (size >= t->len - position) ? t->len : position + size;
        n = text_encode(t, position, end, encoding == 0 || encoding == 1, buffer, buffersize - 1);
    }
    memset(buffer + n, 0, buffersize - n);
}

/* ---------- QuadChar, Locale ---------- */

typedef struct { unsigned char c[4]; } FMQuadChar;
typedef struct { int32_t type; } FMLocale;

EXPORT FMQuadChar *FM_QuadChar_Constructor2(unsigned char c0, unsigned char c1, unsigned char c2,
                                            unsigned char c3, fmxcpt *x)
{
    FMQuadChar *q = (FMQuadChar *)malloc(sizeof(FMQuadChar));
    q->c[0] = c0; q->c[1] = c1; q->c[2] = c2; q->c[3] = c3;
    set_err(x, kNoErr);
    return q;
}

EXPORT FMLocale *FM_Locale_Constructor1(int32_t type, fmxcpt *x)
{
    FMLocale *l = (FMLocale *)malloc(sizeof(FMLocale));
    l->type = type;
    set_err(x, kNoErr);
    return l;
}

/* ---------- FixPt: value = m / 10^18 ---------- */

typedef __int128 i128;
#define FP_DIGITS 18

typedef struct { i128 m; int32_t precision; } FMFixPt;

static i128 pow10i(int n) { i128 p = 1; while (n-- > 0) p *= 10; return p; }

/* The host's text to number: the digits, the first decimal point, and a minus sign standing
 * before them; anything else is skipped ("$1,234.50" is 1234.5, "" is 0). */
static i128 parse_number(const FMText *t)
{
    i128 ip = 0, frac = 0;
    int fd = 0, neg = 0, digit = 0, point = 0, roundup = 0;
    const i128 limit = pow10i(19);
    for (uint32_t i = 0; t && i < t->len; i++) {
        uint16_t c = t->s[i];
        if (c == '-' && !digit && !point) neg = 1;
        else if (c >= '0' && c <= '9') {
            digit = 1;
            if (!point) { if (ip < limit) ip = ip * 10 + (c - '0'); }
            else if (fd < FP_DIGITS) { frac = frac * 10 + (c - '0'); fd++; }
            else if (fd++ == FP_DIGITS) roundup = c >= '5';
        } else if (c == '.' && !point) point = 1;
    }
    if (fd > FP_DIGITS) fd = FP_DIGITS;
    i128 m = ip * pow10i(FP_DIGITS) + frac * pow10i(FP_DIGITS - fd) + roundup;
    return neg ? -m : m;
}

/* Plain decimal text, trailing fraction zeros dropped: 12, 12.5, -0.25. */
static void format_number(i128 m, char *out)
{
    char tmp[64];
    int n = 0, neg = m < 0;
    unsigned __int128 u = neg ? (unsigned __int128)(-m) : (unsigned __int128)m;
    unsigned __int128 one = (unsigned __int128)pow10i(FP_DIGITS);
    unsigned __int128 ip = u / one, fr = u % one;
    do { tmp[n++] = (char)('0' + (int)(ip % 10)); ip /= 10; } while (ip);
    char *p = out;
    if (neg && u) *p++ = '-';
    while (n) *p++ = tmp[--n];
    if (fr) {
        char f[FP_DIGITS + 1];
        for (int i = FP_DIGITS - 1; i >= 0; i--) { f[i] = (char)('0' + (int)(fr % 10)); fr /= 10; }
        int len = FP_DIGITS;
        while (f[len - 1] == '0') len--;
        *p++ = '.';
        memcpy(p, f, len);
        p += len;
    }
    *p = 0;
}

EXPORT FMFixPt *FM_FixPt_Constructor1(int32_t val, int32_t precision, fmxcpt *x)
{
    FMFixPt *f = (FMFixPt *)malloc(sizeof(FMFixPt));
    f->m = (i128)val * pow10i(FP_DIGITS);
    f->precision = precision;
    set_err(x, kNoErr);
    return f;
}

EXPORT int32_t FM_FixPt_AssignFixPt(FMFixPt *self, const FMFixPt *that, fmxcpt *x)
{
    set_err(x, kNoErr);
    if (!self || !that) { set_err(x, kOutOfRange); return 0; }
    self->m = that->m;
    return 1;
}

EXPORT void FM_FixPt_SetPrecision(FMFixPt *self, int32_t precision, fmxcpt *x)
{
    set_err(x, kNoErr);
    if (!self) return;
    if (precision < 0) precision = 0;
    self->precision = precision;
    if (precision >= FP_DIGITS) return;
    i128 unit = pow10i(FP_DIGITS - precision);
    i128 a = self->m < 0 ? -self->m : self->m;
    i128 q = a / unit;
    if ((a % unit) * 2 >= unit) q++;
    self->m = (self->m < 0 ? -q : q) * unit;
}

EXPORT double FM_FixPt_AsFloat(const FMFixPt *self, fmxcpt *x)
{
    char buf[64];
    set_err(x, kNoErr);
    if (!self) return 0;
    format_number(self->m, buf);
    return strtod(buf, NULL);
}

/* ---------- DateTime ---------- */

typedef struct { int32_t year, month, day, hour, minute, sec, usec; } FMDateTime;

/* Days from 1970-01-01 of a proleptic Gregorian date, and back (H. Hinnant's algorithms). */
static int64_t days_from_civil(int64_t y, int64_t m, int64_t d)
{
    y -= m <= 2;
    int64_t era = (y >= 0 ? y : y - 399) / 400;
    int64_t yoe = y - era * 400;
    int64_t doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    int64_t doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
    return era * 146097 + doe - 719468;
}

static void civil_from_days(int64_t z, FMDateTime *dt)
{
    z += 719468;
    int64_t era = (z >= 0 ? z : z - 146096) / 146097;
    int64_t doe = z - era * 146097;
    int64_t yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
    int64_t doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
    int64_t mp = (5 * doy + 2) / 153;
    int64_t d = doy - (153 * mp + 2) / 5 + 1;
    int64_t m = mp < 10 ? mp + 3 : mp - 9;
    dt->year = (int32_t)(yoe + era * 400 + (m <= 2));
    dt->month = (int32_t)m;
    dt->day = (int32_t)d;
}

/* The host counts days from 1/1/0001, which is day 1. */
#define FM_EPOCH_OFFSET 719163

static int64_t floordiv(int64_t a, int64_t b) { int64_t q = a / b; return (a % b && (a < 0) != (b < 0)) ? q - 1 : q; }

static int has_date(const FMDateTime *dt) { return dt->year || dt->month || dt->day; }

EXPORT FMDateTime *FM_DateTime_Constructor1(fmxcpt *x)
{
    set_err(x, kNoErr);
    return (FMDateTime *)calloc(1, sizeof(FMDateTime));
}

EXPORT int16_t FM_DateTime_SetNormalizedDate1(FMDateTime *self, int16_t month, int16_t day, int16_t year, fmxcpt *x)
{
    set_err(x, kNoErr);
    if (!self) return -1;
    int64_t m0 = month - 1;
    int64_t y = year + floordiv(m0, 12);
    int64_t m = m0 - floordiv(m0, 12) * 12 + 1;
    civil_from_days(days_from_civil(y, m, 1) + day - 1, self);
    return 0;
}

EXPORT int16_t FM_DateTime_SetNormalizedTime1(FMDateTime *self, int64_t hour, int16_t minute, int16_t sec, int32_t usec, fmxcpt *x)
{
    set_err(x, kNoErr);
    if (!self) return -1;
    int64_t total = ((hour * 60 + minute) * 60 + sec) * 1000000 + usec;
    int64_t days = floordiv(total, 86400000000LL);
    total -= days * 86400000000LL;
    if (days && has_date(self))
        civil_from_days(days_from_civil(self->year, self->month, self->day) + days, self);
    self->usec = (int32_t)(total % 1000000); total /= 1000000;
    self->sec = (int32_t)(total % 60); total /= 60;
    self->minute = (int32_t)(total % 60);
    self->hour = (int32_t)(total / 60);
    return 0;
}

EXPORT int16_t FM_DateTime_GetYear(const FMDateTime *s, fmxcpt *x) { set_err(x, kNoErr); return s ? (int16_t)s->year : 0; }
EXPORT int16_t FM_DateTime_GetMonth(const FMDateTime *s, fmxcpt *x) { set_err(x, kNoErr); return s ? (int16_t)s->month : 0; }
EXPORT int16_t FM_DateTime_GetDay(const FMDateTime *s, fmxcpt *x) { set_err(x, kNoErr); return s ? (int16_t)s->day : 0; }
EXPORT int32_t FM_DateTime_GetHour(const FMDateTime *s, fmxcpt *x) { set_err(x, kNoErr); return s ? s->hour : 0; }
EXPORT int16_t FM_DateTime_GetMinute(const FMDateTime *s, fmxcpt *x) { set_err(x, kNoErr); return s ? (int16_t)s->minute : 0; }
EXPORT int16_t FM_DateTime_GetSec(const FMDateTime *s, fmxcpt *x) { set_err(x, kNoErr); return s ? (int16_t)s->sec : 0; }

/* Reads an unsigned number at *i, skipping nothing; returns -1 when there is no digit. */
static int64_t read_uint(const FMText *t, uint32_t *i, int *ndigits)
{
    int64_t v = 0;
    *ndigits = 0;
    while (*i < t->len && t->s[*i] >= '0' && t->s[*i] <= '9' && *ndigits < 9) {
        v = v * 10 + (t->s[(*i)++] - '0');
        (*ndigits)++;
    }
    return *ndigits ? v : -1;
}

static void skip_spaces(const FMText *t, uint32_t *i) { while (*i < t->len && (t->s[*i] == ' ' || t->s[*i] == '\t')) (*i)++; }

/* The host's text to date, US style: "M/D/YYYY", optionally followed by " h:mm[:ss][ AM|PM]";
 * a two-digit year falls in 1930-2029. Returns 0 when the text is no such date. */
static int parse_date(const FMText *t, FMDateTime *dt)
{
    uint32_t i = 0;
    int nd;
    memset(dt, 0, sizeof(*dt));
    if (!t) return 0;
    skip_spaces(t, &i);
    int64_t mo = read_uint(t, &i, &nd);
    if (mo < 0 || i >= t->len || t->s[i++] != '/') return 0;
    int64_t d = read_uint(t, &i, &nd);
    if (d < 0 || i >= t->len || t->s[i++] != '/') return 0;
    int64_t y = read_uint(t, &i, &nd);
    if (y < 0) return 0;
    if (nd <= 2) y += y < 30 ? 2000 : 1900;
    if (mo < 1 || mo > 12 || d < 1 || y < 1 || y > 4000) return 0;
    FMDateTime check;
    civil_from_days(days_from_civil(y, mo, d), &check);
    if (check.day != d) return 0;
    dt->year = (int32_t)y; dt->month = (int32_t)mo; dt->day = (int32_t)d;
    skip_spaces(t, &i);
    if (i >= t->len) return 1;
    int64_t h = read_uint(t, &i, &nd), mi = 0, s = 0;
    if (h < 0 || i >= t->len || t->s[i++] != ':') return 0;
    mi = read_uint(t, &i, &nd);
    if (mi < 0) return 0;
    if (i < t->len && t->s[i] == ':') { i++; s = read_uint(t, &i, &nd); if (s < 0) return 0; }
    skip_spaces(t, &i);
    if (i + 1 < t->len && (t->s[i + 1] == 'M' || t->s[i + 1] == 'm')) {
        int pm = t->s[i] == 'P' || t->s[i] == 'p';
        if (!pm && t->s[i] != 'A' && t->s[i] != 'a') return 0;
        if (h < 1 || h > 12) return 0;
        h = h % 12 + (pm ? 12 : 0);
        i += 2;
        skip_spaces(t, &i);
    }
    if (i != t->len || h > 23 || mi > 59 || s > 59) return 0;
    dt->hour = (int32_t)h; dt->minute = (int32_t)mi; dt->sec = (int32_t)s;
    return 1;
}

/* ---------- Data ---------- */

enum { kDTInvalid = 0, kDTText = 1, kDTNumber = 2, kDTDate = 3, kDTTime = 4, kDTTimeStamp = 5 };

typedef struct {
    int32_t type;
    FMText text;       /* kDTText's value, and what GetAsText hands out for the other kinds */
    FMFixPt num;       /* kDTNumber's value, and what GetAsNumber hands out for the others */
    FMDateTime dt;     /* kDTDate/kDTTime/kDTTimeStamp's value */
    FMDateTime dtOut;  /* what GetAsDate hands out */
} FMData;

static void data_init(FMData *d)
{
    memset(d, 0, sizeof(*d));
    d->num.precision = 16;
}

static int64_t dt_days(const FMDateTime *dt) { return days_from_civil(dt->year, dt->month, dt->day) + FM_EPOCH_OFFSET; }
static int64_t dt_secs(const FMDateTime *dt) { return (int64_t)dt->hour * 3600 + dt->minute * 60 + dt->sec; }

EXPORT FMData *FM_Data_Constructor1(fmxcpt *x)
{
    FMData *d = (FMData *)malloc(sizeof(FMData));
    data_init(d);
    set_err(x, kNoErr);
    return d;
}

EXPORT int16_t FM_Data_SetAsText(FMData *d, const FMText *text, const FMLocale *locale, int32_t nativeType, fmxcpt *x)
{
    (void)locale;
    set_err(x, kNoErr);
    if (!d) return -1;
    switch (nativeType) {
    case kDTNumber:
        d->num.m = parse_number(text);
        d->type = kDTNumber;
        return 0;
    case kDTDate:
    case kDTTimeStamp:
        if (!parse_date(text, &d->dt)) return 1;
        if (nativeType == kDTDate) d->dt.hour = d->dt.minute = d->dt.sec = d->dt.usec = 0;
        d->type = nativeType;
        return 0;
    default:
        text_copy(&d->text, text);
        d->type = kDTText;
        return 0;
    }
}

EXPORT void FM_Data_SetAsNumber(FMData *d, const FMFixPt *num, int32_t nativeType, fmxcpt *x)
{
    (void)nativeType;
    set_err(x, kNoErr);
    if (!d || !num) return;
    d->num = *num;
    d->type = kDTNumber;
}

EXPORT void FM_Data_SetAsTimeStamp(FMData *d, const FMDateTime *ts, int32_t nativeType, fmxcpt *x)
{
    (void)nativeType;
    set_err(x, kNoErr);
    if (!d || !ts) return;
    d->dt = *ts;
    d->type = kDTTimeStamp;
}

EXPORT FMText *FM_Data_GetAsText(FMData *d, fmxcpt *x)
{
    char buf[96];
    set_err(x, kNoErr);
    if (!d) return NULL;
    const FMDateTime *t = &d->dt;
    switch (d->type) {
    case kDTText: return &d->text;
    case kDTNumber: format_number(d->num.m, buf); break;
    case kDTDate: snprintf(buf, sizeof buf, "%d/%d/%d", t->month, t->day, t->year); break;
    case kDTTime: snprintf(buf, sizeof buf, "%d:%02d:%02d", t->hour, t->minute, t->sec); break;
    case kDTTimeStamp:
        snprintf(buf, sizeof buf, "%d/%d/%d %d:%02d:%02d", t->month, t->day, t->year, t->hour, t->minute, t->sec);
        break;
    default: buf[0] = 0; break;
    }
    text_set_ascii(&d->text, buf);
    return &d->text;
}

EXPORT FMFixPt *FM_Data_GetAsNumber(FMData *d, fmxcpt *x)
{
    set_err(x, kNoErr);
    if (!d) return NULL;
    switch (d->type) {
    case kDTNumber: break;
    case kDTText: d->num.m = parse_number(&d->text); break;
    case kDTDate: d->num.m = (i128)dt_days(&d->dt) * pow10i(FP_DIGITS); break;
    case kDTTime: d->num.m = (i128)dt_secs(&d->dt) * pow10i(FP_DIGITS); break;
    case kDTTimeStamp: d->num.m = ((i128)(dt_days(&d->dt) - 1) * 86400 + dt_secs(&d->dt)) * pow10i(FP_DIGITS); break;
    default: d->num.m = 0; break;
    }
    return &d->num;
}

EXPORT FMDateTime *FM_Data_GetAsDate(FMData *d, fmxcpt *x)
{
    set_err(x, kNoErr);
    if (!d) return NULL;
    memset(&d->dtOut, 0, sizeof d->dtOut);
    switch (d->type) {
    case kDTText: parse_date(&d->text, &d->dtOut); break;
    case kDTNumber: {
        i128 days = d->num.m / pow10i(FP_DIGITS);
        if (days >= 1 && days <= 1500000) civil_from_days((int64_t)days - FM_EPOCH_OFFSET, &d->dtOut);
        break;
    }
    case kDTDate: case kDTTimeStamp: d->dtOut = d->dt; break;
    default: break;
    }
    return &d->dtOut;
}

/* ---------- DataVect ---------- */

typedef struct { FMData **items; uint32_t n, cap; } FMDataVect;

EXPORT FMDataVect *FM_DataVect_Constructor1(fmxcpt *x)
{
    set_err(x, kNoErr);
    return (FMDataVect *)calloc(1, sizeof(FMDataVect));
}

EXPORT void FM_DataVect_PushBack(FMDataVect *v, const FMData *data, fmxcpt *x)
{
    set_err(x, kNoErr);
    if (!v || !data) return;
    if (v->n == v->cap) {
        v->cap = v->cap ? v->cap * 2 : 8;
        v->items = (FMData **)realloc(v->items, v->cap * sizeof(FMData *));
    }
    FMData *copy = (FMData *)malloc(sizeof(FMData));
    data_init(copy);
    copy->type = data->type;
    text_copy(&copy->text, &data->text);
    copy->num = data->num;
    copy->dt = data->dt;
    v->items[v->n++] = copy;
}

EXPORT uint32_t FM_DataVect_Size(const FMDataVect *v, fmxcpt *x)
{
    set_err(x, kNoErr);
    return v ? v->n : 0;
}

EXPORT FMData *FM_DataVect_At(const FMDataVect *v, uint32_t position, fmxcpt *x)
{
    if (!v || position >= v->n) { set_err(x, kOutOfRange); return NULL; }
    set_err(x, kNoErr);
    return v->items[position];
}

EXPORT FMText *FM_DataVect_AtAsText(const FMDataVect *v, uint32_t position, fmxcpt *x)
{
    FMData *d = FM_DataVect_At(v, position, x);
    return d ? FM_Data_GetAsText(d, x) : NULL;
}

/* ---------- ExprEnv: the registry of plug-in functions ---------- */

typedef struct {
    unsigned char pluginId[4];
    uint16_t functionId;
    char *name, *prototype;  /* UTF-8 */
    int16_t minArgs, maxArgs;
    uint32_t flags;
    void *function;
} Registration;

static Registration *registry;
static int registryCount, registryCap;

static int find_registration(const FMQuadChar *pid, uint16_t fid)
{
    for (int i = 0; i < registryCount; i++)
        if (registry[i].functionId == fid && memcmp(registry[i].pluginId, pid->c, 4) == 0) return i;
    return -1;
}

EXPORT int32_t FM_ExprEnv_RegisterExternalFunction(const FMQuadChar *pluginId, uint16_t functionId,
    const FMText *name, const FMText *prototype, int16_t minArgs, int16_t maxArgs, uint32_t flags,
    void *function, fmxcpt *x)
{
    set_err(x, kNoErr);
    if (!pluginId || !name || !name->len || !function) return -1;
    int i = find_registration(pluginId, functionId);
    if (i < 0) {
        if (registryCount == registryCap) {
            registryCap = registryCap ? registryCap * 2 : 32;
            registry = (Registration *)realloc(registry, registryCap * sizeof(Registration));
        }
        i = registryCount++;
    } else {
        free(registry[i].name);
        free(registry[i].prototype);
    }
    Registration *r = &registry[i];
    memcpy(r->pluginId, pluginId->c, 4);
    r->functionId = functionId;
    r->name = text_to_utf8(name);
    r->prototype = prototype ? text_to_utf8(prototype) : strdup("");
    r->minArgs = minArgs;
    r->maxArgs = maxArgs;
    r->flags = flags;
    r->function = function;
    return 0;
}

EXPORT int32_t FM_ExprEnv_UnRegisterExternalFunction(const FMQuadChar *pluginId, uint16_t functionId, fmxcpt *x)
{
    set_err(x, kNoErr);
    if (!pluginId) return -1;
    int i = find_registration(pluginId, functionId);
    if (i < 0) return -1;
    free(registry[i].name);
    free(registry[i].prototype);
    registry[i] = registry[--registryCount];
    return 0;
}

/* ---------- For the program that plays the host ---------- */

/* Looks a registered function up by name (any case). Returns 1 and fills the non-null outs, or
 * 0 when no function of that name is registered. */
EXPORT int32_t FM_Host_FindFunction(const char *name, void **function, int16_t *minArgs, int16_t *maxArgs,
                                    uint16_t *functionId, char *prototype, int32_t prototypeSize)
{
    for (int i = 0; name && i < registryCount; i++) {
        if (strcasecmp(registry[i].name, name) != 0) continue;
        Registration *r = &registry[i];
        if (function) *function = r->function;
        if (minArgs) *minArgs = r->minArgs;
        if (maxArgs) *maxArgs = r->maxArgs;
        if (functionId) *functionId = r->functionId;
        if (prototype && prototypeSize > 0) {
            strncpy(prototype, r->prototype, (size_t)prototypeSize - 1);
            prototype[prototypeSize - 1] = 0;
        }
        return 1;
    }
    return 0;
}

EXPORT int32_t FM_Host_FunctionCount(void)
{
    return registryCount;
}
