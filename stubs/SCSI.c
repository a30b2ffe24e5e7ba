/*
 * Stand-in for SCSI.dll, the USB temperature logger's native driver.
 *
 * This is not the driver: it plays one logger in memory, so that UsbLogger.exe can read and
 * save settings without the device. Nothing is kept between runs of the program.
 *
 * Memory, at the addresses that MainWindow uses:
 *   0x04000000  6 bytes of identity: hardware version 03 02, hardware type 02 01, firmware 01 08
 *   0x00002100  the 12-byte ASCII ID
 *   0x00018000  the 512-byte settings block (5A A5, sensor byte 01, then zeros)
 *   0x013DC000  the font area, 1 MiB
 * The clock in bytes 0x14..0x19 of the block (year - 1980, month, day, hour, minute, second)
 * runs on from the last clock written, and before any write reads as the host's local time.
 *
 * Windows (for the bitness that UsbLogger.exe runs in):
 *   x86_64-w64-mingw32-gcc -shared -o SCSI.dll stubs/SCSI.c    or    cl /LD stubs\SCSI.c
 */
#include <string.h>
#include <time.h>

#ifdef _WIN32
#define SCSI_EXPORT __declspec(dllexport)
#else
#define SCSI_EXPORT
#endif

#define CMD_READ 0xEC
#define CMD_WRITE 0xCE
#define CLOCK_AT 0x14

struct region
{
    long base;
    long size;
    unsigned char *data;
};

static unsigned char identity[6] = { 0x03, 0x02, 0x02, 0x01, 0x01, 0x08 };
static unsigned char device_id[12] = { 'B', 'L', '0', '0', '0', '0', '0', '0', '0', '0', '0', '1' };
static unsigned char settings[512] = { 0x5A, 0xA5, 0x01 };
static unsigned char font[0x100000];

/* The logger's state; its address is the handle that FindDevice gives out. */
static struct
{
    struct region regions[4];
    int clock_set;
    long long clock_seconds; /* the clock last written, in seconds from 1980-01-01 */
    time_t written_at;
} logger = {
    {
        { 0x04000000, sizeof identity, identity },
        { 0x00002100, sizeof device_id, device_id },
        { 0x00018000, sizeof settings, settings },
        { 0x013DC000, sizeof font, font },
    },
    0, 0, 0
};

/* Days from 1980-01-01 to the given date of the Gregorian calendar. */
static long long days_from_date(long long y, int m, int d)
{
    long long era;
    int yoe, doy;
    y -= m <= 2;
    era = (y >= 0 ? y : y - 399) / 400;
    yoe = (int)(y - era * 400);
    doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    return era * 146097 + yoe * 365 + yoe / 4 - yoe / 100 + doy - 723120;
}

static void date_from_days(long long days, int *y, int *m, int *d)
{
    long long era, yy;
    int doe, yoe, doy, mp;
    days += 723120;
    era = (days >= 0 ? days : days - 146096) / 146097;
    doe = (int)(days - era * 146097);
    yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
    yy = yoe + era * 400;
    doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
    mp = (5 * doy + 2) / 153;
    *d = doy - (153 * mp + 2) / 5 + 1;
    *m = mp < 10 ? mp + 3 : mp - 9;
    *y = (int)(yy + (*m <= 2));
}

/* Puts the logger's present clock into the settings block. */
static void update_clock(void)
{
    unsigned char *c = settings + CLOCK_AT;
    int y, m, d;
    long long s;
    if (!logger.clock_set)
    {
        time_t now = time(NULL);
        struct tm *local = localtime(&now);
        c[0] = (unsigned char)(local->tm_year + 1900 - 1980);
        c[1] = (unsigned char)(local->tm_mon + 1);
        c[2] = (unsigned char)local->tm_mday;
        c[3] = (unsigned char)local->tm_hour;
        c[4] = (unsigned char)local->tm_min;
        c[5] = (unsigned char)local->tm_sec;
        return;
    }
    s = logger.clock_seconds + (long long)difftime(time(NULL), logger.written_at);
    date_from_days(s / 86400, &y, &m, &d);
    c[0] = (unsigned char)(y - 1980);
    c[1] = (unsigned char)m;
    c[2] = (unsigned char)d;
    c[3] = (unsigned char)(s % 86400 / 3600);
    c[4] = (unsigned char)(s % 3600 / 60);
    c[5] = (unsigned char)(s % 60);
}

/* Takes the clock that a write has just put into the settings block. */
static void set_clock(void)
{
    const unsigned char *c = settings + CLOCK_AT;
    logger.clock_seconds = days_from_date(1980 + c[0], c[1], c[2]) * 86400 + c[3] * 3600 + c[4] * 60 + c[5];
    logger.written_at = time(NULL);
    logger.clock_set = 1;
}

/* The region that holds the whole range, or NULL. */
static struct region *find_region(long start, int length)
{
    int i;
    for (i = 0; i < 4; i++)
    {
        struct region *r = &logger.regions[i];
        if (length >= 0 && start >= r->base && start - r->base + length <= r->size)
        {
            return r;
        }
    }
    return NULL;
}

/* Whether the range [start, start + length) meets the clock bytes of the settings block. */
static int touches_clock(long start, int length)
{
    long clock = logger.regions[2].base + CLOCK_AT;
    return start < clock + 6 && start + length > clock;
}

static int equals(const unsigned short *text, const char *expected)
{
    while (*expected != 0)
    {
        if (*text++ != (unsigned char)*expected++)
        {
            return 0;
        }
    }
    return *text == 0;
}

SCSI_EXPORT void *FindDevice(const unsigned short *vendor, const unsigned short *product, const unsigned short *version)
{
    (void)version;
    if (vendor == NULL || product == NULL || !equals(vendor, "Belrovel") || !equals(product, "DataLogger"))
    {
        return NULL;
    }
    return &logger;
}

SCSI_EXPORT int SendHReadData(void *drive, unsigned char cmd, unsigned char *data, int length, int start)
{
    struct region *r = find_region(start, length);
    if (drive != &logger || cmd != CMD_READ || data == NULL || r == NULL)
    {
        return 0;
    }
    if (touches_clock(start, length))
    {
        update_clock();
    }
    memcpy(data, r->data + (start - r->base), (size_t)length);
    return 1;
}

SCSI_EXPORT int SendHWriteData(void *drive, unsigned char cmd, unsigned char *data, int length, int start)
{
    struct region *r = find_region(start, length);
    if (drive != &logger || cmd != CMD_WRITE || data == NULL || r == NULL)
    {
        return 0;
    }
    memcpy(r->data + (start - r->base), data, (size_t)length);
    if (touches_clock(start, length))
    {
        set_clock();
    }
    return 1;
}
