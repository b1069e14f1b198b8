/* Stand-in for PrivarenDSP (the game's native audio library): MIDI input (MidiDeviceManager,
 * MidiInputConsumer). When the setting (environment variable) PRIVAREN_MIDI_INPUT names a standard MIDI
 * file (format 0 or 1, ticks per quarter note, tempo changes honoured), one input device named after the
 * file is listed; the first consumer opens it, and from then on its note-ons and note-offs come at their
 * times in the file, each consumer taking those due since it was made (a note-off, or a note-on of
 * velocity 0, arrives with velocity 0). Each time the engine starts listening again (engine.c: something
 * records after nothing did, as when a song starts), the file starts again from its beginning, for every
 * consumer. Without the setting, or with a file that can't be read, there is
 * no device and no event. */
#include "PrivarenDSP.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* MidiInputConsumer's NativeMidiEvent (sequential): DSP clock time, note, velocity. */
typedef struct {
    int64_t time;
    uint8_t note;
    uint8_t velocity;
} DspMidiEvent;

/* The file's notes in time order, the time in ns from the start of the file. */
typedef struct {
    char path[1024];
    char name[1100];
    int count;
    DspMidiEvent *events;
    int64_t openedAt; /* DSP clock when the first consumer opened the device (or it started again), 0 before */
    int generation;   /* how many times it started again */
} DspMidiFile;

static DspMidiFile midi_file;

typedef struct {
    int64_t tick;
    int order;       /* tempo changes first at the same tick, then the file's order */
    int tempo;       /* microseconds per quarter note, or 0 for a note */
    uint8_t note, velocity;
} MidiItem;

static int compare_items(const void *left, const void *right)
{
    const MidiItem *a = left, *b = right;
    if (a->tick != b->tick)
        return a->tick < b->tick ? -1 : 1;
    return a->order - b->order;
}

static uint32_t read_be(const unsigned char *p, int bytes)
{
    uint32_t value = 0;
    for (int i = 0; i < bytes; ++i)
        value = value << 8 | p[i];
    return value;
}

/* A variable-length quantity at *at (not past end). */
static uint32_t read_varlen(const unsigned char *data, size_t *at, size_t end)
{
    uint32_t value = 0;
    while (*at < end) {
        unsigned char byte = data[(*at)++];
        value = value << 7 | (byte & 0x7F);
        if (!(byte & 0x80))
            break;
    }
    return value;
}

/* Appends the notes and tempo changes of one track chunk. */
static void read_track(const unsigned char *data, size_t at, size_t end, MidiItem **items, int *count, int *capacity)
{
    int64_t tick = 0;
    unsigned char status = 0;
    while (at < end) {
        tick += read_varlen(data, &at, end);
        if (at >= end)
            break;
        if (data[at] & 0x80)
            status = data[at++];
        MidiItem item = {tick, *count, 0, 0, 0};
        int keep = 0;
        if (status == 0xFF) {
            if (at >= end)
                break;
            unsigned char type = data[at++];
            uint32_t length = read_varlen(data, &at, end);
            if (type == 0x51 && length == 3 && at + 3 <= end) {
                item.tempo = (int)read_be(data + at, 3);
                item.order = -1;
                keep = 1;
            }
            if (type == 0x2F)
                break;
            at += length;
            status = 0;
        } else if (status == 0xF0 || status == 0xF7) {
            at += read_varlen(data, &at, end);
            status = 0;
        } else if (status >= 0x80) {
            int kind = status & 0xF0, bytes = kind == 0xC0 || kind == 0xD0 ? 1 : 2;
            if (at + bytes > end)
                break;
            if (kind == 0x90 || kind == 0x80) {
                item.note = data[at] & 0x7F;
                item.velocity = kind == 0x90 ? data[at + 1] & 0x7F : 0;
                keep = 1;
            }
            at += bytes;
        } else {
            break; /* data without a status: not a MIDI track */
        }
        if (!keep)
            continue;
        if (*count == *capacity) {
            *capacity = *capacity ? *capacity * 2 : 64;
            *items = realloc(*items, *capacity * sizeof **items);
        }
        (*items)[(*count)++] = item;
    }
}

/* Reads the file into timed events; returns 0 when it isn't a standard MIDI file. */
static int read_midi_file(const char *path, DspMidiFile *file)
{
    FILE *stream = fopen(path, "rb");
    if (!stream)
        return 0;
    fseek(stream, 0, SEEK_END);
    long size = ftell(stream);
    fseek(stream, 0, SEEK_SET);
    unsigned char *data = malloc(size > 0 ? (size_t)size : 1);
    size_t length = fread(data, 1, size > 0 ? (size_t)size : 0, stream);
    fclose(stream);
    if (length < 14 || memcmp(data, "MThd", 4) || read_be(data + 4, 4) < 6 || (read_be(data + 12, 2) & 0x8000)) {
        free(data);
        return 0;
    }
    int division = (int)read_be(data + 12, 2);
    MidiItem *items = NULL;
    int count = 0, capacity = 0;
    for (size_t at = 8 + read_be(data + 4, 4); at + 8 <= length;) {
        size_t chunk = read_be(data + at + 4, 4), end = at + 8 + chunk < length ? at + 8 + chunk : length;
        if (!memcmp(data + at, "MTrk", 4))
            read_track(data, at + 8, end, &items, &count, &capacity);
        at += 8 + chunk;
    }
    free(data);
    if (count > 0)
        qsort(items, count, sizeof *items, compare_items);
    file->events = calloc(count > 0 ? count : 1, sizeof *file->events);
    file->count = 0;
    double seconds = 0, tempo = 500000; /* 120 BPM until the file says otherwise */
    int64_t lastTick = 0;
    for (int i = 0; i < count; ++i) {
        seconds += (double)(items[i].tick - lastTick) * tempo / 1e6 / (division > 0 ? division : 480);
        lastTick = items[i].tick;
        if (items[i].tempo) {
            tempo = items[i].tempo;
            continue;
        }
        DspMidiEvent *event = &file->events[file->count++];
        event->time = (int64_t)(seconds * 1e9);
        event->note = items[i].note;
        event->velocity = items[i].velocity;
    }
    free(items);
    return 1;
}

/* Reads the file PRIVAREN_MIDI_INPUT names when it names another one than the one read (call under
 * the lock); 1 when there is a device. */
static int midi_device(void)
{
    const char *path = getenv("PRIVAREN_MIDI_INPUT");
    if (!path)
        path = "";
    if (strcmp(path, midi_file.path)) {
        free(midi_file.events);
        memset(&midi_file, 0, sizeof midi_file);
        snprintf(midi_file.path, sizeof midi_file.path, "%s", path);
        if (*path && read_midi_file(path, &midi_file)) {
            const char *base = strrchr(path, '/');
            snprintf(midi_file.name, sizeof midi_file.name, "MIDI file %s", base ? base + 1 : path);
        } else if (*path) {
            dsp_log(1, "MIDI input: can't read %s (only standard MIDI files are read); there is no device", path);
        }
    }
    return midi_file.name[0] != 0;
}

DSP_EXPORT int32_t DeviceSupportsMidi(void) { return 1; }

DSP_EXPORT size_t MidiDeviceObserverInit(void) { return dsp_disposable_noop(); }

DSP_EXPORT void MidiDeviceObserverDestroy(size_t instance)
{
    dsp_subscriptions_orphan((void *)instance);
    DisposableDestroy(instance, 0);
}

/* Sends one snapshot { devices, added, removed } of string lists (the managed side frees them): the
 * file's device, listed and added, or nothing. */
DSP_EXPORT size_t MidiDeviceObserverSubscribe(size_t instance, DspCallbacks callbacks)
{
    size_t subscription = dsp_subscribe(DSP_SUB_MIDI_DEVICES, (void *)instance, callbacks);
    dsp_lock();
    const char *names[1] = {midi_file.name};
    int count = midi_device() ? 1 : 0;
    struct {
        size_t devices, added, removed;
    } snapshot = {dsp_string_list_make(names, count), dsp_string_list_make(names, count),
                  dsp_string_list_make(NULL, 0)};
    dsp_unlock();
    if (callbacks.onNext)
        callbacks.onNext(callbacks.id, (size_t)&snapshot);
    return subscription;
}

void dsp_midi_restart(void)
{
    if (!midi_device())
        return;
    midi_file.openedAt = dsp_now();
    midi_file.generation++;
}

/* A consumer: the next event of the file it takes (of the file's start it knows). */
typedef struct {
    int next;
    int generation;
} DspMidiConsumer;

DSP_EXPORT size_t MidiConsumerInit(void)
{
    DspMidiConsumer *consumer = calloc(1, sizeof *consumer);
    dsp_lock();
    if (midi_device()) {
        int64_t now = dsp_now();
        if (!midi_file.openedAt)
            midi_file.openedAt = now;
        while (consumer->next < midi_file.count && midi_file.openedAt + midi_file.events[consumer->next].time < now)
            consumer->next++;
    }
    consumer->generation = midi_file.generation;
    dsp_unlock();
    return (size_t)consumer;
}

DSP_EXPORT void MidiConsumerDestroy(size_t handle) { free((void *)handle); }

/* Copies the events due by now into events[eventsOff ...]; returns how many. */
DSP_EXPORT int32_t MidiConsumerPop(size_t handle, DspMidiEvent *events, size_t eventsOff, size_t eventsLen)
{
    DspMidiConsumer *consumer = (DspMidiConsumer *)handle;
    int32_t popped = 0;
    dsp_lock();
    int64_t now = dsp_now();
    if (consumer->generation != midi_file.generation) {
        consumer->generation = midi_file.generation;
        consumer->next = 0;
    }
    while ((size_t)popped < eventsLen && consumer->next < midi_file.count && midi_file.openedAt &&
           midi_file.openedAt + midi_file.events[consumer->next].time <= now) {
        DspMidiEvent event = midi_file.events[consumer->next++];
        event.time += midi_file.openedAt;
        events[eventsOff + popped++] = event;
    }
    dsp_unlock();
    return popped;
}
