/*
 * STAND-IN for the native PDF-to-CAD conversion engine that src/PDF2AutoCAD.Net.cs calls through
 * DllImport("PDF2AutoCAD.dll"). The real engine cannot be had here, so this file is not it: it
 * renders nothing. It keeps the engine's calling rules and error codes so that the library can run:
 * it refuses every licence PIN, reads a PDF only far enough to count its page objects, and writes
 * one file per selected page. A .dxf holds one TEXT entity naming the input file and the page.
 * This stand-in does not write the DWG format: a .dwg holds the same text as a placeholder.
 * StandInUnlock is not part of the engine; only the tests call it, to begin behind the licence check.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum
{
    OK = 0,
    WrongParam = 2,
    UnrecognizedFileType = 5,
    NotInitialized = 7,
    LMLInvalidPIN = 2007,
    PCVOutOfRange = 3004,
    PCVNothingToConvert = 3016,
    PCVFileCreate = 3022,
    PCVFileOpen = 3023,
    PDLPDFNoSecHandler = 4027
};

typedef struct Doc
{
    uint32_t id;
    uint32_t pages;
    unsigned char *selected; /* one flag per page; none set means all pages */
    char *name;              /* the input file's name, without its folder */
    struct Doc *next;
} Doc;

static int initialized;
static uint32_t lastId;
static Doc *docs;

/* UTF-16 from the LPWStr marshalling into a new UTF-8 string; NULL reads as "". */
static char *utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s && s[n])
        n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80)
            *o++ = (char)c;
        else if (c < 0x800)
            *o++ = (char)(0xC0 | c >> 6), *o++ = (char)(0x80 | (c & 0x3F));
        else if (c < 0x10000)
            *o++ = (char)(0xE0 | c >> 12), *o++ = (char)(0x80 | (c >> 6 & 0x3F)), *o++ = (char)(0x80 | (c & 0x3F));
        else
            *o++ = (char)(0xF0 | c >> 18), *o++ = (char)(0x80 | (c >> 12 & 0x3F)),
            *o++ = (char)(0x80 | (c >> 6 & 0x3F)), *o++ = (char)(0x80 | (c & 0x3F));
    }
    *o = 0;
    return out;
}

static int readable(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (f)
        fclose(f);
    return f != NULL;
}

/* An empty template means none; any other must be a file that can be read. */
static uint32_t checkTemplate(const uint16_t *templateFilePath)
{
    char *path = utf8(templateFilePath);
    uint32_t rc = *path && !readable(path) ? PCVFileOpen : OK;
    free(path);
    return rc;
}

static const char *find(const char *from, const char *end, const char *what)
{
    size_t n = strlen(what);
    for (; from + n <= end; from++)
        if (memcmp(from, what, n) == 0)
            return from;
    return NULL;
}

/* Counts the page objects: /Type /Page (or /Type/Page), but not /Pages. */
static uint32_t countPages(const char *data, size_t size)
{
    const char *end = data + size, *p = data;
    uint32_t pages = 0;
    while ((p = find(p, end, "/Type")) != NULL)
    {
        p += 5;
        while (p < end && (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n'))
            p++;
        if (p + 5 <= end && memcmp(p, "/Page", 5) == 0 &&
            (p + 5 == end || !((p[5] >= 'A' && p[5] <= 'Z') || (p[5] >= 'a' && p[5] <= 'z') || (p[5] >= '0' && p[5] <= '9'))))
            pages++;
    }
    return pages;
}

static uint32_t openDoc(const uint16_t *inFilePath, const uint16_t *templateFilePath, Doc **result)
{
    char *path = utf8(inFilePath);
    FILE *f = fopen(path, "rb");
    if (!f)
    {
        free(path);
        return PCVFileOpen;
    }
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *data = malloc(size > 0 ? (size_t)size : 1);
    size = (long)fread(data, 1, size > 0 ? (size_t)size : 0, f);
    fclose(f);

    uint32_t rc = OK, pages = 0;
    if (size < 5 || memcmp(data, "%PDF-", 5) != 0)
        rc = UnrecognizedFileType;
    else if (find(data, data + size, "/Encrypt"))
        rc = PDLPDFNoSecHandler;
    else if ((pages = countPages(data, (size_t)size)) == 0)
        rc = PCVNothingToConvert;
    else
        rc = checkTemplate(templateFilePath);
    free(data);
    if (rc != OK)
    {
        free(path);
        return rc;
    }

    Doc *doc = calloc(1, sizeof(Doc));
    const char *slash = strrchr(path, '/');
    doc->name = strdup(slash ? slash + 1 : path);
    free(path);
    doc->pages = pages;
    doc->selected = calloc(pages, 1);
    *result = doc;
    return OK;
}

static void freeDoc(Doc *doc)
{
    free(doc->selected);
    free(doc->name);
    free(doc);
}

static Doc *findDoc(uint32_t docID)
{
    for (Doc *d = docs; d; d = d->next)
        if (d->id == docID)
            return d;
    return NULL;
}

static uint32_t writePage(const char *dir, const char *base, const char *ext, const Doc *doc, uint32_t page)
{
    size_t n = strlen(dir) + strlen(base) + 32;
    char *path = malloc(n);
    snprintf(path, n, "%s%s%s_%u.%s", dir, *dir ? "/" : "", base, page, ext);
    FILE *f = fopen(path, "wb");
    free(path);
    if (!f)
        return PCVFileCreate;
    fprintf(f, "0\nSECTION\n2\nENTITIES\n0\nTEXT\n8\n0\n10\n0.0\n20\n0.0\n30\n0.0\n40\n2.5\n1\n%s page %u\n0\nENDSEC\n0\nEOF\n",
            doc->name, page);
    return fclose(f) == 0 ? OK : PCVFileCreate;
}

uint32_t PDF2AutoCADInitialize(const char *pin)
{
    return pin && *pin ? LMLInvalidPIN : WrongParam;
}

void StandInUnlock(void)
{
    initialized = 1;
}

void PDF2AutoCADUnInitialize(void)
{
    while (docs)
    {
        Doc *next = docs->next;
        freeDoc(docs);
        docs = next;
    }
    initialized = 0;
}

uint32_t PDF2AutoCADOpen(const uint16_t *inFilePath, uint32_t *docID, const uint16_t *templateFilePath, const char *password)
{
    (void)password; /* the stand-in decrypts nothing */
    if (!initialized)
        return NotInitialized;
    Doc *doc;
    uint32_t rc = openDoc(inFilePath, templateFilePath, &doc);
    if (rc != OK)
        return rc;
    doc->id = ++lastId;
    doc->next = docs;
    docs = doc;
    *docID = doc->id;
    return OK;
}

uint32_t PDF2AutoCADGetPagesNum(uint32_t docID, uint32_t *pagesNum)
{
    if (!initialized)
        return NotInitialized;
    Doc *doc = findDoc(docID);
    if (!doc)
        return WrongParam;
    *pagesNum = doc->pages;
    return OK;
}

uint32_t PDF2AutoCADSelectPageRange(uint32_t docID, uint32_t firstPageNo, uint32_t lastPageNo)
{
    if (!initialized)
        return NotInitialized;
    Doc *doc = findDoc(docID);
    if (!doc)
        return WrongParam;
    if (firstPageNo < 1 || lastPageNo > doc->pages || firstPageNo > lastPageNo)
        return PCVOutOfRange;
    memset(doc->selected + firstPageNo - 1, 1, lastPageNo - firstPageNo + 1);
    return OK;
}

uint32_t PDF2AutoCADSelectPage(uint32_t docID, uint32_t pageNo)
{
    return PDF2AutoCADSelectPageRange(docID, pageNo, pageNo);
}

uint32_t PDF2AutoCADRemoveSelection(uint32_t docID)
{
    if (!initialized)
        return NotInitialized;
    Doc *doc = findDoc(docID);
    if (!doc)
        return WrongParam;
    memset(doc->selected, 0, doc->pages);
    return OK;
}

uint32_t PDF2AutoCADConvert(uint32_t docID, const uint16_t *outDirPath, const uint16_t *baseFileName, uint8_t format,
                            const uint16_t *templateFilePath)
{
    if (!initialized)
        return NotInitialized;
    Doc *doc = findDoc(docID);
    if (!doc || (format != 1 && format != 2))
        return WrongParam;
    uint32_t rc = checkTemplate(templateFilePath);
    int any = 0;
    for (uint32_t i = 0; i < doc->pages; i++)
        any |= doc->selected[i];
    char *dir = utf8(outDirPath), *base = utf8(baseFileName);
    for (uint32_t i = 0; rc == OK && i < doc->pages; i++)
        if (!any || doc->selected[i])
            rc = writePage(dir, base, format == 1 ? "dxf" : "dwg", doc, i + 1);
    free(dir);
    free(base);
    return rc;
}

uint32_t PDF2AutoCADClose(uint32_t docID)
{
    if (!initialized)
        return NotInitialized;
    for (Doc **link = &docs; *link; link = &(*link)->next)
        if ((*link)->id == docID)
        {
            Doc *doc = *link;
            *link = doc->next;
            freeDoc(doc);
            return OK;
        }
    return WrongParam;
}

/* The one call opens, converts and closes, leaving no handle behind. */
uint32_t PDF2AutoCAD(const uint16_t *inFilePath, const uint16_t *outDirPath, const uint16_t *baseFileName, uint8_t format,
                     const uint16_t *templateFilePath, const char *password)
{
    uint32_t docID, rc = PDF2AutoCADOpen(inFilePath, &docID, templateFilePath, password);
    if (rc != OK)
        return rc;
    rc = PDF2AutoCADConvert(docID, outDirPath, baseFileName, format, templateFilePath);
    PDF2AutoCADClose(docID);
    return rc;
}
