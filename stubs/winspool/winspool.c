/*
 * Stand-in for the Windows print spooler (winspool.drv), built as libwinspool.drv.so.
 * Printers and jobs are the Win32_Printer and Win32_PrintJob files of the folder that SPOOL_DIR
 * names; a change handle reports the jobs whose files changed since its previous call.
 */
#include <dirent.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define MAX_SLOTS 1024
#define PRINTER_BASE 0x1000
#define CHANGE_BASE 0x2000

#define PRINTER_CHANGE_ADD_JOB 0x00000100
#define PRINTER_CHANGE_SET_JOB 0x00000200
#define PRINTER_CHANGE_DELETE_JOB 0x00000400
#define JOB_NOTIFY_TYPE 1
#define JOB_NOTIFY_FIELD_DEVMODE 9
#define JOB_NOTIFY_FIELD_STATUS 10
#define JOB_NOTIFY_FIELD_TOTAL_PAGES 20
#define JOB_NOTIFY_FIELD_PAGES_PRINTED 21
#define JOB_STATUS_DELETED 0x00000100
#define DM_COPIES 0x00000100
#define DM_DUPLEX 0x00001000

typedef struct {
    uint16_t Type;
    uint16_t Reserved0;
    uint32_t Reserved1;
    uint32_t Reserved2;
    uint32_t Count;
    uint16_t *pFields;
} PRINTER_NOTIFY_OPTIONS_TYPE;

typedef struct {
    uint32_t Version;
    uint32_t Flags;
    uint32_t Count;
    PRINTER_NOTIFY_OPTIONS_TYPE *pTypes;
} PRINTER_NOTIFY_OPTIONS;

typedef struct {
    uint16_t Type;
    uint16_t Field;
    uint32_t Reserved;
    uint32_t Id;
    union {
        uint32_t adwData[2];
        struct {
            uint32_t cbBuf;
            void *pBuf;
        } Data;
    } NotifyData;
} PRINTER_NOTIFY_INFO_DATA;

typedef struct {
    uint32_t Version;
    uint32_t Flags;
    uint32_t Count;
    PRINTER_NOTIFY_INFO_DATA aData[1];
} PRINTER_NOTIFY_INFO;

typedef struct {
    uint16_t dmDeviceName[32];
    uint16_t dmSpecVersion;
    uint16_t dmDriverVersion;
    uint16_t dmSize;
    uint16_t dmDriverExtra;
    uint32_t dmFields;
    int16_t dmOrientation;
    int16_t dmPaperSize;
    int16_t dmPaperLength;
    int16_t dmPaperWidth;
    int16_t dmScale;
    int16_t dmCopies;
    int16_t dmDefaultSource;
    int16_t dmPrintQuality;
    int16_t dmColor;
    int16_t dmDuplex;
    int16_t dmYResolution;
    int16_t dmTTOption;
    int16_t dmCollate;
    uint16_t dmFormName[32];
    uint16_t dmLogPixels;
    uint32_t dmBitsPerPel;
    uint32_t dmPelsWidth;
    uint32_t dmPelsHeight;
    uint32_t dmNup;
    uint32_t dmDisplayFrequency;
    uint32_t dmICMMethod;
    uint32_t dmICMIntent;
    uint32_t dmMediaType;
    uint32_t dmDitherType;
    uint32_t dmReserved1;
    uint32_t dmReserved2;
    uint32_t dmPanningWidth;
    uint32_t dmPanningHeight;
} DEVMODEW;

/* A job file as last seen by a change handle. */
typedef struct {
    char file[256];
    uint32_t job_id;
    long long inode, size, mtime_sec, mtime_nsec;
    int present;
} seen_job;

/* The values of a job file that the notifications carry. */
typedef struct {
    char printer[256];
    uint32_t job_id, total_pages, pages_printed, status, copies, duplex;
} job_values;

typedef struct {
    int open, watching;
    char printer[256];
    uint16_t fields[16];
    uint32_t field_count;
    seen_job *seen;
    size_t seen_count;
} slot;

static slot slots[MAX_SLOTS];
static size_t slot_count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int class_dir(const char *class_name, char *path, size_t size)
{
    const char *root = getenv("SPOOL_DIR");
    if (root == NULL || *root == '\0')
        return 0;
    snprintf(path, size, "%s/%s", root, class_name);
    return 1;
}

/* Reads the Name, JobId and spooler values of an instance file. */
static int read_values(const char *path, job_values *values)
{
    char line[1024];
    FILE *file = fopen(path, "r");
    if (file == NULL)
        return 0;
    memset(values, 0, sizeof(*values));
    while (fgets(line, sizeof(line), file) != NULL) {
        char *value = strchr(line, '=');
        if (value == NULL)
            continue;
        *value++ = '\0';
        value[strcspn(value, "\r\n")] = '\0';
        if (strcmp(line, "Name") == 0)
            snprintf(values->printer, sizeof(values->printer), "%s", value);
        else if (strcmp(line, "JobId") == 0)
            values->job_id = (uint32_t)strtoul(value, NULL, 10);
        else if (strcmp(line, "TotalPages") == 0)
            values->total_pages = (uint32_t)strtoul(value, NULL, 10);
        else if (strcmp(line, "PagesPrinted") == 0)
            values->pages_printed = (uint32_t)strtoul(value, NULL, 10);
        else if (strcmp(line, "StatusMask") == 0)
            values->status = (uint32_t)strtoul(value, NULL, 10);
        else if (strcmp(line, "Copies") == 0)
            values->copies = (uint32_t)strtoul(value, NULL, 10);
        else if (strcmp(line, "Duplex") == 0)
            values->duplex = (uint32_t)strtoul(value, NULL, 10);
    }
    fclose(file);
    return 1;
}

/* A job's Name is "<printer>, <JobId>": keeps the part before the comma. */
static int job_of_printer(job_values *values, const char *printer)
{
    char *comma = strchr(values->printer, ',');
    if (comma != NULL)
        *comma = '\0';
    return strcmp(values->printer, printer) == 0;
}

static slot *slot_of(void *handle, intptr_t base)
{
    intptr_t index = (intptr_t)handle - base;
    if (index < 0 || (size_t)index >= slot_count || !slots[index].open)
        return NULL;
    return &slots[index];
}

static void utf16_to_utf8(const uint16_t *text, char *out, size_t size)
{
    size_t n = 0;
    for (; *text != 0 && n + 4 < size; text++) {
        uint32_t c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
}

/* A job file of the slot's printer and how it changed since the slot last looked. */
typedef struct {
    seen_job job;
    job_values values;
    uint32_t change;
} job_change;

/* Lists the printer's job files, new, changed or unchanged, then the ones deleted since. */
static size_t scan_jobs(slot *s, job_change **changes_out)
{
    char dir_path[4096], path[8192];
    job_change *changes = NULL;
    size_t count = 0, i;
    DIR *dir;
    struct dirent *entry;

    for (i = 0; i < s->seen_count; i++)
        s->seen[i].present = 0;
    if (class_dir("Win32_PrintJob", dir_path, sizeof(dir_path)) && (dir = opendir(dir_path)) != NULL) {
        while ((entry = readdir(dir)) != NULL) {
            struct stat st;
            job_values values;
            seen_job *known = NULL;
            if (entry->d_name[0] == '.')
                continue;
            snprintf(path, sizeof(path), "%s/%s", dir_path, entry->d_name);
            if (stat(path, &st) != 0 || !S_ISREG(st.st_mode) || !read_values(path, &values) || !job_of_printer(&values, s->printer))
                continue;
            for (i = 0; i < s->seen_count; i++)
                if (strcmp(s->seen[i].file, entry->d_name) == 0)
                    known = &s->seen[i];
            changes = realloc(changes, (count + 1) * sizeof(job_change));
            memset(&changes[count], 0, sizeof(job_change));
            snprintf(changes[count].job.file, sizeof(changes[count].job.file), "%s", entry->d_name);
            changes[count].job.job_id = values.job_id;
            changes[count].job.inode = (long long)st.st_ino;
            changes[count].job.size = (long long)st.st_size;
            changes[count].job.mtime_sec = (long long)st.st_mtim.tv_sec;
            changes[count].job.mtime_nsec = (long long)st.st_mtim.tv_nsec;
            changes[count].values = values;
            if (known == NULL)
                changes[count].change = PRINTER_CHANGE_ADD_JOB;
            else if (known->inode != changes[count].job.inode || known->size != changes[count].job.size
                     || known->mtime_sec != changes[count].job.mtime_sec || known->mtime_nsec != changes[count].job.mtime_nsec)
                changes[count].change = PRINTER_CHANGE_SET_JOB;
            if (known != NULL)
                known->present = 1;
            count++;
        }
        closedir(dir);
    }
    for (i = 0; i < s->seen_count; i++) {
        if (s->seen[i].present)
            continue;
        changes = realloc(changes, (count + 1) * sizeof(job_change));
        memset(&changes[count], 0, sizeof(job_change));
        changes[count].job = s->seen[i];
        changes[count].values.job_id = s->seen[i].job_id;
        changes[count].values.status = JOB_STATUS_DELETED;
        changes[count].change = PRINTER_CHANGE_DELETE_JOB;
        count++;
    }
    *changes_out = changes;
    return count;
}

/* Keeps the files that still stand as what the slot has seen. */
static void remember(slot *s, job_change *changes, size_t count)
{
    size_t i;
    free(s->seen);
    s->seen = malloc((count > 0 ? count : 1) * sizeof(seen_job));
    s->seen_count = 0;
    for (i = 0; i < count; i++)
        if (changes[i].change != PRINTER_CHANGE_DELETE_JOB)
            s->seen[s->seen_count++] = changes[i].job;
}

static int asked(slot *s, uint16_t field)
{
    uint32_t i;
    for (i = 0; i < s->field_count; i++)
        if (s->fields[i] == field)
            return 1;
    return 0;
}

int OpenPrinterW(const uint16_t *pPrinterName, void **phPrinter, void *pDefault)
{
    char name[256], dir_path[4096], path[8192];
    job_values values;
    int found = 0;
    DIR *dir;
    struct dirent *entry;
    (void)pDefault;

    if (pPrinterName == NULL || phPrinter == NULL || !class_dir("Win32_Printer", dir_path, sizeof(dir_path)))
        return 0;
    utf16_to_utf8(pPrinterName, name, sizeof(name));
    if ((dir = opendir(dir_path)) == NULL)
        return 0;
    while (!found && (entry = readdir(dir)) != NULL) {
        snprintf(path, sizeof(path), "%s/%s", dir_path, entry->d_name);
        found = entry->d_name[0] != '.' && read_values(path, &values) && strcmp(values.printer, name) == 0;
    }
    closedir(dir);
    if (!found)
        return 0;

    pthread_mutex_lock(&lock);
    if (slot_count == MAX_SLOTS) {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    memset(&slots[slot_count], 0, sizeof(slot));
    slots[slot_count].open = 1;
    snprintf(slots[slot_count].printer, sizeof(slots[slot_count].printer), "%s", name);
    *phPrinter = (void *)(intptr_t)(PRINTER_BASE + slot_count);
    slot_count++;
    pthread_mutex_unlock(&lock);
    return 1;
}

void *FindFirstPrinterChangeNotification(void *hPrinter, uint32_t fdwFilter, uint32_t fdwOptions, PRINTER_NOTIFY_OPTIONS *pPrinterNotifyOptions)
{
    slot *s;
    job_change *changes;
    size_t count;
    uint32_t t, f;
    (void)fdwFilter;
    (void)fdwOptions;

    pthread_mutex_lock(&lock);
    s = slot_of(hPrinter, PRINTER_BASE);
    if (s == NULL) {
        pthread_mutex_unlock(&lock);
        return (void *)(intptr_t)-1;
    }
    s->field_count = 0;
    for (t = 0; pPrinterNotifyOptions != NULL && t < pPrinterNotifyOptions->Count; t++) {
        PRINTER_NOTIFY_OPTIONS_TYPE *type = &pPrinterNotifyOptions->pTypes[t];
        for (f = 0; type->Type == JOB_NOTIFY_TYPE && f < type->Count && s->field_count < 16; f++)
            s->fields[s->field_count++] = type->pFields[f];
    }
    count = scan_jobs(s, &changes);
    remember(s, changes, count);
    free(changes);
    s->watching = 1;
    pthread_mutex_unlock(&lock);
    return (void *)(intptr_t)(CHANGE_BASE + (s - slots));
}

int FindNextPrinterChangeNotification(void *hChange, uint32_t *pdwChange, PRINTER_NOTIFY_OPTIONS *pvReserved, PRINTER_NOTIFY_INFO **ppPrinterNotifyInfo)
{
    static const uint16_t order[] = { JOB_NOTIFY_FIELD_TOTAL_PAGES, JOB_NOTIFY_FIELD_PAGES_PRINTED, JOB_NOTIFY_FIELD_DEVMODE, JOB_NOTIFY_FIELD_STATUS };
    slot *s;
    job_change *changes;
    size_t count, data_size, i, o;
    PRINTER_NOTIFY_INFO *info;
    DEVMODEW *devmode;
    (void)pvReserved;

    pthread_mutex_lock(&lock);
    s = slot_of(hChange, CHANGE_BASE);
    if (s == NULL || !s->watching) {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    *pdwChange = 0;
    *ppPrinterNotifyInfo = NULL;
    count = scan_jobs(s, &changes);

    /* Room for every field of every job, and a DEVMODEW each; Count tells the entries filled. */
    data_size = (count > 0 ? 4 * count : 1) * sizeof(PRINTER_NOTIFY_INFO_DATA);
    info = calloc(1, offsetof(PRINTER_NOTIFY_INFO, aData) + data_size + count * sizeof(DEVMODEW));
    devmode = (DEVMODEW *)((char *)info + offsetof(PRINTER_NOTIFY_INFO, aData) + data_size);
    info->Version = 2;
    for (i = 0; i < count; i++) {
        job_values *v = &changes[i].values;
        *pdwChange |= changes[i].change;
        if (changes[i].change == 0)
            continue;
        for (o = 0; o < 4; o++) {
            PRINTER_NOTIFY_INFO_DATA *data;
            if (!asked(s, order[o]) || (changes[i].change == PRINTER_CHANGE_DELETE_JOB && order[o] != JOB_NOTIFY_FIELD_STATUS))
                continue;
            data = &info->aData[info->Count++];
            data->Type = JOB_NOTIFY_TYPE;
            data->Field = order[o];
            data->Id = v->job_id;
            if (order[o] == JOB_NOTIFY_FIELD_TOTAL_PAGES)
                data->NotifyData.adwData[0] = v->total_pages;
            else if (order[o] == JOB_NOTIFY_FIELD_PAGES_PRINTED)
                data->NotifyData.adwData[0] = v->pages_printed;
            else if (order[o] == JOB_NOTIFY_FIELD_STATUS)
                data->NotifyData.adwData[0] = v->status;
            else {
                devmode->dmSize = sizeof(DEVMODEW);
                devmode->dmSpecVersion = 0x0401;
                devmode->dmFields = DM_COPIES | DM_DUPLEX;
                devmode->dmCopies = (int16_t)v->copies;
                devmode->dmDuplex = (int16_t)v->duplex;
                data->NotifyData.Data.cbBuf = sizeof(DEVMODEW);
                data->NotifyData.Data.pBuf = devmode++;
            }
        }
    }

    /* The caller frees the buffer with FreePrinterNotifyInfo. */
    if (*pdwChange != 0)
        *ppPrinterNotifyInfo = info;
    else
        free(info);
    remember(s, changes, count);
    free(changes);
    pthread_mutex_unlock(&lock);
    return 1;
}

int FreePrinterNotifyInfo(PRINTER_NOTIFY_INFO *pPrinterNotifyInfo)
{
    free(pPrinterNotifyInfo);
    return 1;
}

int ClosePrinter(intptr_t hPrinter)
{
    slot *s;
    pthread_mutex_lock(&lock);
    s = slot_of((void *)hPrinter, PRINTER_BASE);
    if (s != NULL) {
        s->open = 0;
        s->watching = 0;
        free(s->seen);
        s->seen = NULL;
        s->seen_count = 0;
    }
    pthread_mutex_unlock(&lock);
    return s != NULL;
}
