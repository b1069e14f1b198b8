/* Stand-in for PrivarenDSP (the game's native audio library): native strings, string and int lists,
 * disposables, the observable subscriptions, the log/debug/analytics hooks and the DSP clock. */
#define _GNU_SOURCE
#include "PrivarenDSP.h"

#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

static pthread_mutex_t dsp_mutex = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

void dsp_lock(void) { pthread_mutex_lock(&dsp_mutex); }
void dsp_unlock(void) { pthread_mutex_unlock(&dsp_mutex); }

/* ---- strings ---- */

NativeStringHandle dsp_string_make(const char *text)
{
    NativeStringHandle handle;
    size_t length = strlen(text);
    char *copy = malloc(length + 1);
    memcpy(copy, text, length + 1);
    handle.size = length + 1;
    handle.data = copy;
    handle.unused = NULL;
    handle.allocated = 1;
    return handle;
}

size_t dsp_string_pointer(const char *text)
{
    NativeStringHandle *handle = malloc(sizeof *handle);
    *handle = dsp_string_make(text);
    return (size_t)handle;
}

DSP_EXPORT void StringDestroy(NativeStringHandle str)
{
    if (str.allocated)
        free((void *)str.data);
}

DSP_EXPORT void StringHandlePointerDestroy(size_t strPtr)
{
    free((void *)strPtr);
}

/* ---- string list: the items are views into the list, freed with it ---- */

typedef struct {
    int32_t count;
    char **items;
} DspStringList;

size_t dsp_string_list_make(const char *const *items, int count)
{
    DspStringList *list = calloc(1, sizeof *list);
    list->count = count;
    list->items = calloc(count > 0 ? count : 1, sizeof(char *));
    for (int i = 0; i < count; ++i)
        list->items[i] = strdup(items[i]);
    return (size_t)list;
}

DSP_EXPORT void StringListDestroy(size_t listPtr)
{
    DspStringList *list = (DspStringList *)listPtr;
    if (!list)
        return;
    for (int i = 0; i < list->count; ++i)
        free(list->items[i]);
    free(list->items);
    free(list);
}

DSP_EXPORT int32_t StringListCount(size_t listPtr)
{
    DspStringList *list = (DspStringList *)listPtr;
    return list ? list->count : 0;
}

DSP_EXPORT NativeStringHandle StringListItemAt(size_t listPtr, int32_t index)
{
    DspStringList *list = (DspStringList *)listPtr;
    NativeStringHandle handle = {0, NULL, NULL, 0};
    if (list && index >= 0 && index < list->count) {
        handle.size = strlen(list->items[index]) + 1;
        handle.data = list->items[index];
    }
    return handle;
}

/* ---- int list (nothing in this stand-in returns one; the accessors work on any that would) ---- */

typedef struct {
    int32_t count;
    int32_t *items;
} DspIntList;

DSP_EXPORT void IntListDestroy(size_t listHandle)
{
    DspIntList *list = (DspIntList *)listHandle;
    if (!list)
        return;
    free(list->items);
    free(list);
}

DSP_EXPORT int32_t IntListCount(size_t listHandle)
{
    DspIntList *list = (DspIntList *)listHandle;
    return list ? list->count : 0;
}

DSP_EXPORT int32_t IntListItemAt(size_t listHandle, int32_t index)
{
    DspIntList *list = (DspIntList *)listHandle;
    return list && index >= 0 && index < list->count ? list->items[index] : 0;
}

/* ---- disposables ---- */

static void noop_destroy(DspDisposable *self) { free(self); }

size_t dsp_disposable_noop(void)
{
    DspDisposable *disposable = malloc(sizeof *disposable);
    disposable->destroy = noop_destroy;
    return (size_t)disposable;
}

DSP_EXPORT void DisposableDestroy(size_t disposable, int32_t wait)
{
    (void)wait; /* nothing runs asynchronously here, so there is nothing to wait for */
    DspDisposable *d = (DspDisposable *)disposable;
    if (d)
        d->destroy(d);
}

/* ---- subscriptions of the persistent observables ---- */

typedef struct DspSubscription {
    DspDisposable base;
    int kind;
    void *owner;
    DspCallbacks callbacks;
    struct DspSubscription *next;
} DspSubscription;

static DspSubscription *subscriptions;

static void subscription_destroy(DspDisposable *self)
{
    dsp_lock();
    for (DspSubscription **link = &subscriptions; *link; link = &(*link)->next) {
        if (&(*link)->base == self) {
            *link = (*link)->next;
            break;
        }
    }
    dsp_unlock();
    free(self);
}

size_t dsp_subscribe(int kind, void *owner, DspCallbacks callbacks)
{
    DspSubscription *sub = calloc(1, sizeof *sub);
    sub->base.destroy = subscription_destroy;
    sub->kind = kind;
    sub->owner = owner;
    sub->callbacks = callbacks;
    dsp_lock();
    sub->next = subscriptions;
    subscriptions = sub;
    dsp_unlock();
    return (size_t)sub;
}

void dsp_publish_string(int kind, void *owner, const char *text)
{
    /* The callbacks are collected under the lock and called outside it, in subscription order. */
    DspCallbacks *targets = NULL;
    int count = 0, capacity = 0;
    dsp_lock();
    for (DspSubscription *sub = subscriptions; sub; sub = sub->next) {
        if (sub->kind != kind || sub->owner != owner)
            continue;
        if (count == capacity) {
            capacity = capacity ? capacity * 2 : 4;
            targets = realloc(targets, capacity * sizeof *targets);
        }
        targets[count++] = sub->callbacks;
    }
    dsp_unlock();
    for (int i = count - 1; i >= 0; --i)
        if (targets[i].onNext)
            targets[i].onNext(targets[i].id, dsp_string_pointer(text));
    free(targets);
}

void dsp_subscriptions_orphan(void *owner)
{
    dsp_lock();
    for (DspSubscription *sub = subscriptions; sub; sub = sub->next)
        if (sub->owner == owner)
            sub->owner = NULL;
    dsp_unlock();
}

void dsp_complete_unit(DspCallbacks callbacks)
{
    if (callbacks.onNext)
        callbacks.onNext(callbacks.id, 0);
    if (callbacks.onCompleted)
        callbacks.onCompleted(callbacks.id);
}

void dsp_complete_string(DspCallbacks callbacks, const char *text)
{
    if (callbacks.onNext)
        callbacks.onNext(callbacks.id, dsp_string_pointer(text));
    if (callbacks.onCompleted)
        callbacks.onCompleted(callbacks.id);
}

void dsp_fail(DspCallbacks callbacks, const char *message)
{
    if (callbacks.onError)
        callbacks.onError(callbacks.id, dsp_string_make(message));
}

/* ---- log, debug and analytics hooks ---- */

typedef void (*DspLogFunction)(NativeStringHandle text);
typedef void (*DspStackTraceFunction)(char *output, int32_t outputSize);

static DspLogFunction log_functions[3];
static DspStackTraceFunction stack_trace_function;

DSP_EXPORT void SetUnityLoggingFunctions(DspLogFunction info, DspLogFunction warning, DspLogFunction error)
{
    dsp_lock();
    log_functions[0] = info;
    log_functions[1] = warning;
    log_functions[2] = error;
    dsp_unlock();
}

DSP_EXPORT void SetManagedStackTraceDelegate(DspStackTraceFunction nativeCallback)
{
    dsp_lock();
    stack_trace_function = nativeCallback;
    dsp_unlock();
}

void dsp_log(int level, const char *format, ...)
{
    char message[1024];
    va_list args;
    va_start(args, format);
    vsnprintf(message, sizeof message, format, args);
    va_end(args);

    dsp_lock();
    DspLogFunction function = log_functions[level];
    DspStackTraceFunction trace = stack_trace_function;
    dsp_unlock();
    if (!function)
        return;
    if (level == 2 && trace) {
        /* Errors carry the managed stack trace, as the registered debug hook provides it. */
        char stack[2048];
        stack[0] = 0;
        trace(stack, sizeof stack);
        char *full = NULL;
        if (asprintf(&full, "%s\n%s", message, stack) >= 0) {
            function(dsp_string_make(full));
            free(full);
            return;
        }
    }
    function(dsp_string_make(message));
}

DSP_EXPORT size_t NativeAnalyticsSubscribe(DspCallbacks callbacks)
{
    /* The stand-in sends no analytics events of its own; the subscription stays open until disposed. */
    return dsp_subscribe(DSP_SUB_ANALYTICS, NULL, callbacks);
}

/* ---- DSP clock: nanoseconds of the monotonic clock ---- */

typedef struct {
    int64_t periodNumerator;
    int64_t periodDenominator;
} DspPeriodInfo;

int64_t dsp_now(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (int64_t)now.tv_sec * 1000000000LL + now.tv_nsec;
}

DSP_EXPORT DspPeriodInfo YDSPTimeInfo(void)
{
    DspPeriodInfo info = {1, 1000000000LL};
    return info;
}

DSP_EXPORT int64_t YDSPTimeNow(void)
{
    return dsp_now();
}
