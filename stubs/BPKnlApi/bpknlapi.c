/*
 * Заглушка BPKnlApi.dll (stubs/BPKnlApi) — библиотека считывателя платежных поручений «АПС-Ридер».
 * Клиент (PaymentScanner) загружает ее через LoadLibrary/GetProcAddress из kernel32 и берет функции
 * ApiInit, GetVersion, GetErrorStrS, HardwareBeep, GetApiData, GetXMLData, ApiDone. В Mono этих функций kernel32 нет:
 * SmartBudget.exe.config переадресует их (dllmap) сюда же — LoadLibrary (dlopen, имя без пути ищется рядом с этой
 * библиотекой, как в каталоге программы Windows) и GetProcAddress (dlsym).
 * «Сканирование» (GetApiData) читает карточку документа (XML <Doc DocId="1"><f1>...</f1>...</Doc>, UTF-8) из файла
 * BPKnlApi.xml в каталоге, который клиент передает в ApiInit: это каталог библиотеки из настройки ReaderDllPath
 * (пустая настройка — каталог программы). GetXMLData отдает считанную карточку один раз, как устройство.
 * Строки: маршалер Mono передает UTF-8; возвращенную строку освобождает free(), поэтому она strdup.
 * Размер realCount при успехе — число символов (клиент берет buffer.ToString(0, realCount)), при ошибке 9 — нужный
 * размер буфера в байтах.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

enum { ERR_OK = 0, ERR_NOT_INIT = 1, ERR_NO_CARD = 2, ERR_NO_DEVICE = 3, ERR_BUFFER = 9 };

static char g_dir[4096];
static int g_init;
static char *g_card;          /* считанная и еще не отданная карточка */

static void self_dir(char *buf, size_t size)
{
    Dl_info info;
    strcpy(buf, ".");
    if (dladdr((void *)self_dir, &info) && info.dli_fname) {
        snprintf(buf, size, "%s", info.dli_fname);
        char *slash = strrchr(buf, '/');
        if (slash) *slash = 0; else strcpy(buf, ".");
    }
}

static void to_unix(char *s)
{
    for (; *s; s++) if (*s == '\\') *s = '/';
}

/* ---------- kernel32 ---------- */
void *LoadLibrary(const char *name)
{
    char path[4096];
    if (!name) return NULL;
    if (strchr(name, '/') || strchr(name, '\\')) snprintf(path, sizeof(path), "%s", name);
    else { self_dir(path, sizeof(path)); snprintf(path + strlen(path), sizeof(path) - strlen(path), "/%s", name); }
    to_unix(path);
    void *h = dlopen(path, RTLD_NOW);
    if (!h) fprintf(stderr, "BPKnlApi (заглушка): %s\n", dlerror());
    return h;
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

/* ---------- API считывателя ---------- */
int64_t ApiInit(const char *dir)
{
    struct stat st;
    if (dir && *dir) snprintf(g_dir, sizeof(g_dir), "%s", dir); else self_dir(g_dir, sizeof(g_dir));
    to_unix(g_dir);
    g_init = stat(g_dir, &st) == 0 && S_ISDIR(st.st_mode);
    return g_init ? ERR_OK : ERR_NO_DEVICE;
}

void ApiDone(void)
{
    free(g_card);
    g_card = NULL;
    g_init = 0;
}

void HardwareBeep(int count)
{
    fprintf(stderr, "BPKnlApi (заглушка): звуковой сигнал x%d\n", count);
}

char *GetErrorStrS(int code)
{
    switch (code) {
    case ERR_OK: return strdup("Нет ошибок");
    case ERR_NOT_INIT: return strdup("Считыватель не инициализирован");
    case ERR_NO_CARD: return strdup("Документ не считан (нет файла карточки BPKnlApi.xml)");
    case ERR_NO_DEVICE: return strdup("Считыватель не найден");
    case ERR_BUFFER: return strdup("Недостаточный размер буфера");
    default: return strdup("Неизвестная ошибка");
    }
}

/* Число символов UTF-8 */
static int utf8_len(const char *s)
{
    int n = 0;
    for (; *s; s++) if ((*s & 0xC0) != 0x80) n++;
    return n;
}

static int put(const char *text, int bufSize, char *buffer, int *realCount)
{
    int need = (int)strlen(text) + 1;
    if (bufSize < need) { *realCount = need; return ERR_BUFFER; }
    memcpy(buffer, text, need);
    *realCount = utf8_len(text);
    return ERR_OK;
}

int GetVersion(int bufSize, char *buffer, int *realCount)
{
    return put("BPKnlApi 1.0 (заглушка, карточки из файла)", bufSize, buffer, realCount);
}

/* «Сканирование»: чтение карточки из файла */
int GetApiData(int bufSize, char *buffer, int *realCount)
{
    char path[4200];
    (void)bufSize; (void)buffer;
    if (!g_init) return ERR_NOT_INIT;
    snprintf(path, sizeof(path), "%s/BPKnlApi.xml", g_dir);
    FILE *f = fopen(path, "rb");
    if (!f) return ERR_NO_CARD;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    free(g_card);
    g_card = calloc(1, size + 1);
    size_t got = fread(g_card, 1, size, f);
    fclose(f);
    g_card[got] = 0;
    if (realCount) *realCount = (int)got;
    return ERR_OK;
}

int GetXMLData(int bufSize, char *buffer, int *realCount)
{
    if (!g_init) return ERR_NOT_INIT;
    if (!g_card) { *realCount = 0; return ERR_OK; }
    int rc = put(g_card, bufSize, buffer, realCount);
    if (rc == ERR_OK) { free(g_card); g_card = NULL; }
    return rc;
}
