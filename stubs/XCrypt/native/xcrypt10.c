/*
 * Заглушка XCrypt10.ocx (stubs/XCrypt/native): родная часть. Клиент вызывает ActiveX XCrypt10.ocx через P/Invoke
 * ([DllImport("XCrypt10.ocx")]: CPGetSignature, SelectCertificate, CalcURL). В Mono P/Invoke идёт только в родную
 * библиотеку, поэтому этот файл собирается в разделяемую библиотеку ELF с именем XCrypt10.ocx, которую Mono
 * находит рядом со сборкой клиента. Каждая функция передаёт вызов в управляемый класс XCrypt10Lib.XCrypt
 * (сборка XCrypt10Lib.dll рядом с этой библиотекой или по пути SB_XCRYPT_ASSEMBLY) через встраиваемый API Mono,
 * символы которого берутся из уже работающего процесса mono (dlsym), без связывания с libmono.
 * Строки: маршалер Mono передаёт UTF-8 и освобождает возвращённую строку через free(), поэтому результат — strdup.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void *(*fn_domain_get)(void);
typedef void *(*fn_assembly_open)(void *, const char *);
typedef void *(*fn_get_image)(void *);
typedef void *(*fn_class_from_name)(void *, const char *, const char *);
typedef void *(*fn_method_from_name)(void *, const char *, int);
typedef void *(*fn_runtime_invoke)(void *, void *, void **, void **);
typedef void *(*fn_string_new)(void *, const char *);
typedef char *(*fn_string_to_utf8)(void *);
typedef void (*fn_free)(void *);
typedef void *(*fn_object_unbox)(void *);

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static void *g_class;
static fn_domain_get p_domain_get;
static fn_runtime_invoke p_invoke;
static fn_string_new p_string_new;
static fn_string_to_utf8 p_to_utf8;
static fn_free p_free;
static fn_method_from_name p_method;

static void *sym(const char *name)
{
    void *p = dlsym(RTLD_DEFAULT, name);
    if (!p)
        fprintf(stderr, "XCrypt10.ocx (заглушка): в процессе нет функции Mono %s\n", name);
    return p;
}

/* Каталог, где лежит эта библиотека */
static void self_dir(char *buf, size_t size)
{
    Dl_info info;
    buf[0] = 0;
    if (dladdr((void *)self_dir, &info) && info.dli_fname) {
        strncpy(buf, info.dli_fname, size - 1);
        buf[size - 1] = 0;
        char *slash = strrchr(buf, '/');
        if (slash)
            *slash = 0;
        else
            strcpy(buf, ".");
    }
}

/* Класс XCrypt10Lib.XCrypt (загружается один раз) */
static void *get_class(void)
{
    pthread_mutex_lock(&g_lock);
    if (!g_class) {
        fn_assembly_open p_open = (fn_assembly_open)sym("mono_domain_assembly_open");
        fn_get_image p_image = (fn_get_image)sym("mono_assembly_get_image");
        fn_class_from_name p_class = (fn_class_from_name)sym("mono_class_from_name");
        p_domain_get = (fn_domain_get)sym("mono_domain_get");
        p_method = (fn_method_from_name)sym("mono_class_get_method_from_name");
        p_invoke = (fn_runtime_invoke)sym("mono_runtime_invoke");
        p_string_new = (fn_string_new)sym("mono_string_new");
        p_to_utf8 = (fn_string_to_utf8)sym("mono_string_to_utf8");
        p_free = (fn_free)sym("mono_free");
        if (p_open && p_image && p_class && p_domain_get && p_method && p_invoke && p_string_new && p_to_utf8 && p_free) {
            char path[4096];
            const char *env = getenv("SB_XCRYPT_ASSEMBLY");
            if (env && *env) {
                strncpy(path, env, sizeof(path) - 1);
                path[sizeof(path) - 1] = 0;
            } else {
                self_dir(path, sizeof(path) - 32);
                strcat(path, "/XCrypt10Lib.dll");
            }
            void *assembly = p_open(p_domain_get(), path);
            if (!assembly)
                fprintf(stderr, "XCrypt10.ocx (заглушка): не загружена сборка %s\n", path);
            else
                g_class = p_class(p_image(assembly), "XCrypt10Lib", "XCrypt");
        }
    }
    pthread_mutex_unlock(&g_lock);
    return g_class;
}

/* Вызов статического метода с аргументами-строками (и необязательным int); результат — строка через malloc */
static char *call(const char *method, int argc, const char **strs, int *intArg)
{
    void *klass = get_class();
    if (!klass)
        return NULL;
    void *m = p_method(klass, method, argc);
    if (!m) {
        fprintf(stderr, "XCrypt10.ocx (заглушка): нет метода XCrypt.%s\n", method);
        return NULL;
    }
    void *domain = p_domain_get();
    void *args[4];
    int i, n = intArg ? argc - 1 : argc;
    for (i = 0; i < n; i++)
        args[i] = strs[i] ? p_string_new(domain, strs[i]) : NULL;
    if (intArg)
        args[n] = intArg;
    void *exc = NULL;
    void *res = p_invoke(m, NULL, args, &exc);
    if (exc || !res)
        return NULL;
    char *utf8 = p_to_utf8(res);
    char *copy = utf8 ? strdup(utf8) : NULL;
    if (utf8)
        p_free(utf8);
    return copy;
}

char *CPGetSignature(const char *data, const char *password, int provider)
{
    const char *a[2] = { data, password };
    return call("CPGetSignature", 3, a, &provider);
}

char *SelectCertificate(const char *signerName)
{
    const char *a[1] = { signerName };
    return call("SelectCertificate", 1, a, NULL);
}

char *CalcURL(const char *url, const char *signerName)
{
    const char *a[2] = { url, signerName };
    return call("CalcURL", 2, a, NULL);
}
