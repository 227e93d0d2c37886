/*
 * Stand-in for the Windows and MSVC runtime functions that Module1's utility, bookkeeping and helpers reach
 * (ole32, OLEAUT32, KERNEL32, MSVCR100), and for FileTimeToPackedTime of SelvenoUtil.dll, the maker's
 * utility library: the host OS's functions are not rebuilt, only these few,
 * under the names Module1's imports use, so the module's own code runs on an OS without them.
 * COM initialisation answers success; new/delete, memory copies, pointer encoding, rand/srand/_time64, _cexit,
 * _localtime64, the wide-character functions at MSVC's 2-byte wchar_t and BSTR/VARIANT basics do the real
 * work. Built only off Windows; Module1's imports resolve here through NativeStandIn.cs.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef WCHAR *BSTR;

#define S_OK 0
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define DISP_E_BADVARTYPE ((HRESULT)0x80020008)
#define VT_EMPTY 0
#define VT_BSTR 8
#define VT_DISPATCH 9
#define VT_VARIANT 12
#define VT_UNKNOWN 13
#define VT_ARRAY 0x2000
#define VT_BYREF 0x4000

typedef struct tagVARIANT
{
    uint16_t vt;
    uint16_t wReserved1;
    uint16_t wReserved2;
    uint16_t wReserved3;
    union
    {
        BSTR bstrVal;
        int64_t llVal;
        unsigned char raw[16];
    } value;
} VARIANT;

/* COM */
HRESULT CoInitialize(void *reserved) { return S_OK; }
HRESULT CoInitializeEx(void *reserved, uint32_t coinit) { return S_OK; }
HRESULT CoInitializeSecurity(void *sd, int32_t count, void *services, void *reserved1, uint32_t authnLevel,
                             uint32_t impLevel, void *authList, uint32_t capabilities, void *reserved3) { return S_OK; }
void CoUninitialize(void) { }

/* operator new, delete and delete[]: export_names.py gives them their MSVC names ??2@YAPEAX_K@Z,
   ??3@YAXPEAX@Z and ??_V@YAXPEAX@Z, which no C identifier (nor the ELF linker) can spell */
void *QQ2QYAPEAX_KQZ(size_t size) { return malloc(size ? size : 1); }
void QQ3QYAXPEAXQZ(void *p) { free(p); }
void QQ_VQYAXPEAXQZ(void *p) { free(p); }

int memcpy_s(void *dest, size_t destSize, const void *src, size_t count)
{
    if (count == 0)
        return 0;
    if (dest == NULL)
        return 22; /* EINVAL */
    if (src == NULL || destSize < count)
    {
        memset(dest, 0, destSize);
        return src == NULL ? 22 : 34; /* EINVAL, ERANGE */
    }
    memcpy(dest, src, count);
    return 0;
}

/* the runtime's clean-up without ending the process: here only the C streams need it */
void _cexit(void) { fflush(NULL); }

/* pointer encoding with a per-process secret */
static uintptr_t s_cookie;

__attribute__((constructor)) static void init_cookie(void)
{
    s_cookie = ((uintptr_t)time(NULL) * 2654435761u) ^ (uintptr_t)&s_cookie ^ 0x5a5a5a5au;
}

void *EncodePointer(void *p) { return (void *)((uintptr_t)p ^ s_cookie); }
void *DecodePointer(void *p) { return (void *)((uintptr_t)p ^ s_cookie); }
void *_encoded_null(void) { return EncodePointer(NULL); }

/* the MSVC runtime's generator: 15-bit results */
static uint32_t s_seed = 1;
void srand(unsigned int seed) { s_seed = seed; }
int rand(void)
{
    s_seed = s_seed * 214013u + 2531011u;
    return (int)((s_seed >> 16) & 0x7fff);
}

int64_t _time64(int64_t *t)
{
    int64_t now = (int64_t)time(NULL);
    if (t != NULL)
        *t = now;
    return now;
}

/* MSVC's struct tm: nine ints */
typedef struct
{
    int32_t tm_sec, tm_min, tm_hour, tm_mday, tm_mon, tm_year, tm_wday, tm_yday, tm_isdst;
} MSVC_TM;

static MSVC_TM s_tm;

MSVC_TM *_localtime64(const int64_t *t)
{
    struct tm local;
    time_t value;
    if (t == NULL || *t < 0)
        return NULL;
    value = (time_t)*t;
    if (localtime_r(&value, &local) == NULL)
        return NULL;
    s_tm.tm_sec = local.tm_sec;
    s_tm.tm_min = local.tm_min;
    s_tm.tm_hour = local.tm_hour;
    s_tm.tm_mday = local.tm_mday;
    s_tm.tm_mon = local.tm_mon;
    s_tm.tm_year = local.tm_year;
    s_tm.tm_wday = local.tm_wday;
    s_tm.tm_yday = local.tm_yday;
    s_tm.tm_isdst = local.tm_isdst;
    return &s_tm;
}

/* SelvenoUtil.dll: the MS-DOS packed date (high 16 bits) and time (low 16 bits) of a FILETIME as given */
typedef struct
{
    uint32_t dwLowDateTime;
    uint32_t dwHighDateTime;
} FILETIME;

uint32_t FileTimeToPackedTime(const FILETIME *ft)
{
    uint64_t ticks = ((uint64_t)ft->dwHighDateTime << 32) | ft->dwLowDateTime;
    time_t seconds = (time_t)(ticks / 10000000u) - 11644473600LL; /* from 1601 to 1970 */
    struct tm utc;
    if (gmtime_r(&seconds, &utc) == NULL || utc.tm_year < 80 || utc.tm_year > 207)
        return 0;
    return ((uint32_t)(((utc.tm_year - 80) << 9) | ((utc.tm_mon + 1) << 5) | utc.tm_mday) << 16)
        | (uint32_t)((utc.tm_hour << 11) | (utc.tm_min << 5) | (utc.tm_sec / 2));
}

/* wide-character functions over MSVC's 2-byte wchar_t (the C library's work on 4 bytes here) */
WCHAR *wcschr(const WCHAR *str, WCHAR c)
{
    for (;; str++)
    {
        if (*str == c)
            return (WCHAR *)str;
        if (*str == 0)
            return NULL;
    }
}

WCHAR *wcsrchr(const WCHAR *str, WCHAR c)
{
    const WCHAR *found = NULL;
    for (;; str++)
    {
        if (*str == c)
            found = str;
        if (*str == 0)
            return (WCHAR *)found;
    }
}

WCHAR *wcspbrk(const WCHAR *str, const WCHAR *control)
{
    const WCHAR *c;
    for (; *str != 0; str++)
    {
        for (c = control; *c != 0; c++)
        {
            if (*c == *str)
                return (WCHAR *)str;
        }
    }
    return NULL;
}

WCHAR *wcsstr(const WCHAR *str, const WCHAR *sub)
{
    size_t i;
    for (;; str++)
    {
        for (i = 0; sub[i] != 0 && str[i] == sub[i]; i++)
        {
        }
        if (sub[i] == 0)
            return (WCHAR *)str;
        if (*str == 0)
            return NULL;
    }
}

int wcscat_s(WCHAR *dest, size_t size, const WCHAR *src)
{
    size_t end = 0, i = 0;
    if (dest == NULL || size == 0)
        return 22; /* EINVAL */
    while (end < size && dest[end] != 0)
        end++;
    if (src == NULL || end == size)
    {
        dest[0] = 0;
        return 22;
    }
    do
    {
        if (end + i == size)
        {
            dest[0] = 0;
            return 34; /* ERANGE */
        }
        dest[end + i] = src[i];
    } while (src[i++] != 0);
    return 0;
}

int _itow_s(int value, WCHAR *dest, size_t size, int radix)
{
    WCHAR digits[33];
    size_t count = 0, i = 0;
    uint32_t rest = (uint32_t)value;
    int negative = radix == 10 && value < 0;
    if (dest == NULL || size == 0)
        return 22; /* EINVAL */
    if (radix < 2 || radix > 36)
    {
        dest[0] = 0;
        return 22;
    }
    if (negative)
        rest = 0u - rest;
    do
    {
        digits[count++] = (WCHAR)"0123456789abcdefghijklmnopqrstuvwxyz"[rest % (uint32_t)radix];
        rest /= (uint32_t)radix;
    } while (rest != 0);
    if (count + negative >= size)
    {
        dest[0] = 0;
        return 34; /* ERANGE */
    }
    if (negative)
        dest[i++] = '-';
    while (count > 0)
        dest[i++] = digits[--count];
    dest[i] = 0;
    return 0;
}

/* BSTR: a 4-byte length prefix in bytes, the characters, a terminating null */
BSTR SysAllocStringByteLen(const char *psz, uint32_t len)
{
    char *block = malloc(sizeof(uint32_t) + len + sizeof(WCHAR));
    if (block == NULL)
        return NULL;
    *(uint32_t *)block = len;
    if (psz != NULL)
        memcpy(block + sizeof(uint32_t), psz, len);
    memset(block + sizeof(uint32_t) + len, 0, sizeof(WCHAR));
    return (BSTR)(block + sizeof(uint32_t));
}

BSTR SysAllocString(const WCHAR *psz)
{
    uint32_t len = 0;
    if (psz == NULL)
        return NULL;
    while (psz[len] != 0)
        len++;
    return SysAllocStringByteLen((const char *)psz, len * sizeof(WCHAR));
}

uint32_t SysStringByteLen(BSTR bstr) { return bstr == NULL ? 0 : ((uint32_t *)bstr)[-1]; }
uint32_t SysStringLen(BSTR bstr) { return SysStringByteLen(bstr) / sizeof(WCHAR); }

void SysFreeString(BSTR bstr)
{
    if (bstr != NULL)
        free((char *)bstr - sizeof(uint32_t));
}

/* VARIANT: plain values and BSTRs */
void VariantInit(VARIANT *v) { v->vt = VT_EMPTY; }

HRESULT VariantClear(VARIANT *v)
{
    if (v->vt == VT_BSTR)
        SysFreeString(v->value.bstrVal);
    v->vt = VT_EMPTY;
    return S_OK;
}

HRESULT VariantCopy(VARIANT *dest, const VARIANT *src)
{
    if (dest == src)
        return S_OK;
    if (!(src->vt & VT_BYREF) && ((src->vt & VT_ARRAY) || src->vt == VT_DISPATCH || src->vt == VT_UNKNOWN || src->vt == VT_VARIANT))
        return DISP_E_BADVARTYPE;
    VariantClear(dest);
    *dest = *src;
    if (src->vt == VT_BSTR && src->value.bstrVal != NULL)
    {
        dest->value.bstrVal = SysAllocStringByteLen((const char *)src->value.bstrVal, SysStringByteLen(src->value.bstrVal));
        if (dest->value.bstrVal == NULL)
        {
            dest->vt = VT_EMPTY;
            return E_OUTOFMEMORY;
        }
    }
    return S_OK;
}
