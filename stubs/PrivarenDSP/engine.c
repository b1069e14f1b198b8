/* Stand-in for PrivarenDSP (the game's native audio library): the audio engine (AudioEngine) and what
 * hangs on it. The engine has one input device and one output device that plays nothing. The input is
 * the 16-bit PCM WAV named by the setting (environment variable) PRIVAREN_INPUT_WAV, read when the
 * engine starts and converted to the engine's rate: it starts when something records (an input consumer or
 * synced measurement) and runs in real time from then, channel 0 the left (or only) channel, channel 1 the
 * right, then silence; when nothing records any more it stops, and it starts again from its beginning
 * (and the MIDI file with it, midi.c) the next time something records, as a player plays along again each
 * time the game listens (each song); without the setting the input is silent. Once started, a
 * thread runs the buffers in real time (each buffer at its time on the clock): input consumers and synced
 * measurements get the input's samples, output and mixdown consumers get silence,
 * producers' samples are taken and dropped, files played by a producer advance. The input level, the RMS
 * monitors and the clipping detectors read the input's samples. States, selected devices, device types
 * and settings go to the managed side as JSON, as the wrappers expect. Effects, synths and reverb take
 * their settings and make silence; no feedback is detected. MIDI is in midi.c. */
#include "PrivarenDSP.h"

#include <math.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define DEVICE_TYPE "Stand-in"
#define INPUT_DEVICE "Silent input"
#define OUTPUT_DEVICE "Silent output"
#define DEFAULT_BUFFER_SIZE 256

enum { REASON_INITIAL = 0, REASON_DRIVER = 1, REASON_REMOVED = 2, REASON_MANUAL = 3, REASON_WATCHDOG = 4 };

typedef struct {
    int selected;
    int running;
    int reason;
    int bufferSize;
    int channels[8];
    int channelCount;
    float masterVolume;
    int inputMonitoring;
    int64_t lastProcessTime;
    pthread_t thread;
    int threadStarted;
    int stopThread;
    DspLimiterSettings limiter;
    DspPcm input;         /* the PRIVAREN_INPUT_WAV file at the engine's rate (no frames without it) */
    char inputPath[1024];
    int inputPosition;    /* frames of the input already delivered */
    int inputStarted;     /* set by the first input consumer */
    float inputLevel;     /* RMS of the latest buffer of channel 0 */
} DspEngine;

enum { NODE_INPUT, NODE_OUTPUT, NODE_MIXDOWN, NODE_PRODUCER, NODE_FILE_PRODUCER, NODE_RMS, NODE_CLIPPING,
       NODE_MEASUREMENT };

typedef struct DspNode {
    int kind;
    DspEngine *engine;
    DspRingBuffer *first;
    DspRingBuffer *second;
    void *file;
    int paused;
    float volume;
    size_t filter;
    int channel;           /* input channel of a consumer (its slot) or a meter */
    double attack, release; /* RMS monitor: seconds; a clipping detector's decay time is in attack */
    double on, off;        /* clipping detector: seconds over the threshold to clip, under it to stop */
    float threshold;
    double meanSquare;     /* RMS monitor's smoothed mean square */
    float peak;            /* RMS monitor's decaying peak; clipping detector's decaying envelope */
    double over, under;    /* clipping detector: seconds over and under the threshold so far */
    int clipping;
    float *recording;      /* synced measurement: where the input is recorded, its length, frames so far */
    size_t recordingCount, length, elapsed;
    struct DspNode *next;
} DspNode;

static DspNode *nodes;

/* ---- JSON the wrappers read ---- */

static void state_json(DspEngine *engine, int input, char *out, size_t size)
{
    char channels[128] = "";
    if (input)
        for (int i = 0; i < engine->channelCount; ++i)
            snprintf(channels + strlen(channels), sizeof channels - strlen(channels), "%s%d", i ? "," : "",
                     engine->channels[i]);
    snprintf(out, size,
             "{\"ChangeReason\":%d,\"Running\":%s,\"SampleRate\":%d.0,\"Channels\":[%s],\"BufferSize\":%d,\"Latency\":0}",
             engine->reason, engine->running ? "true" : "false", engine->running ? DSP_SAMPLE_RATE : 0,
             input ? channels : (engine->running ? "0,1" : ""), engine->running ? engine->bufferSize : 0);
}

static const char selected_json[] =
    "{\"DeviceType\":\"" DEVICE_TYPE "\",\"InputDevice\":\"" INPUT_DEVICE "\",\"OutputDevice\":\"" OUTPUT_DEVICE
    "\",\"Inputs\":[\"Input 1\"],\"Outputs\":[\"Output 1\",\"Output 2\"],\"BufferSizes\":[128,256,512,1024],"
    "\"DefaultBufferSize\":256}";

static const char device_type_json[] =
    "{\"Name\":\"" DEVICE_TYPE "\",\"InputDevices\":[\"" INPUT_DEVICE "\"],\"OutputDevices\":[\"" OUTPUT_DEVICE
    "\"],\"DefaultInputDevice\":\"" INPUT_DEVICE "\",\"DefaultOutputDevice\":\"" OUTPUT_DEVICE "\"}";

static void publish_states(DspEngine *engine)
{
    char input[256], output[256];
    dsp_lock();
    state_json(engine, 1, input, sizeof input);
    state_json(engine, 0, output, sizeof output);
    dsp_unlock();
    dsp_publish_string(DSP_SUB_INPUT_STATE, engine, input);
    dsp_publish_string(DSP_SUB_OUTPUT_STATE, engine, output);
}

/* ---- the buffer thread ---- */

/* The decay factor over dt seconds for a time constant (0 when there is no time constant). */
static double decay(double dt, double seconds) { return seconds > 0 ? exp(-dt / seconds) : 0; }

/* Meters take one buffer of their channel (call under the lock). */
static void meter_update(DspNode *node, const float *x, int n)
{
    double dt = (double)n / DSP_SAMPLE_RATE, sum = 0;
    float peak = 0;
    if (node->kind == NODE_RMS) {
        for (int i = 0; i < n; ++i) {
            sum += (double)x[i] * x[i];
            peak = fabsf(x[i]) > peak ? fabsf(x[i]) : peak;
        }
        double meanSquare = n > 0 ? sum / n : 0;
        double a = decay(dt, meanSquare > node->meanSquare ? node->attack : node->release);
        node->meanSquare = a * node->meanSquare + (1 - a) * meanSquare;
        float held = (float)(node->peak * decay(dt, node->release));
        node->peak = peak > held ? peak : held;
        return;
    }
    double perSample = decay(1.0 / DSP_SAMPLE_RATE, node->attack);
    float highest = 0;
    for (int i = 0; i < n; ++i) {
        float held = (float)(node->peak * perSample);
        node->peak = fabsf(x[i]) > held ? fabsf(x[i]) : held;
        highest = node->peak > highest ? node->peak : highest;
    }
    if (highest >= node->threshold) {
        node->over += dt;
        node->under = 0;
        if (node->over >= node->on)
            node->clipping = 1;
    } else {
        node->under += dt;
        node->over = 0;
        if (node->under >= node->off)
            node->clipping = 0;
    }
}

/* Fills the buffer of each input channel from the input file (silence before it starts and after its
 * end) and advances it (call under the lock); answers 1 when the input starts with this buffer. */
static int engine_read_input(DspEngine *engine, float *left, float *right, int n)
{
    int starts = 0, listening = 0;
    memset(left, 0, n * sizeof(float));
    memset(right, 0, n * sizeof(float));
    for (DspNode *node = nodes; node; node = node->next)
        if (node->engine == engine && (node->kind == NODE_INPUT || node->kind == NODE_MEASUREMENT))
            listening = 1;
    if (!listening) {
        /* Nobody records: the input stops, to start again from its beginning when something records. */
        engine->inputStarted = 0;
        engine->inputPosition = 0;
        return 0;
    }
    if (!engine->inputStarted) {
        engine->inputStarted = starts = 1;
        dsp_midi_restart();
    }
    if (engine->inputPosition >= engine->input.frames)
        return starts;
    int count = engine->input.frames - engine->inputPosition < n ? engine->input.frames - engine->inputPosition : n;
    memcpy(left, engine->input.left + engine->inputPosition, count * sizeof(float));
    memcpy(right, engine->input.right + engine->inputPosition, count * sizeof(float));
    engine->inputPosition += count;
    return starts;
}

static void *engine_thread(void *argument)
{
    DspEngine *engine = argument;
    dsp_lock();
    int bufferSize = engine->bufferSize;
    dsp_unlock();
    float *left = malloc(bufferSize * sizeof(float)), *right = malloc(bufferSize * sizeof(float));
    struct timespec next;
    clock_gettime(CLOCK_MONOTONIC, &next);
    for (;;) {
        dsp_lock();
        int stop = engine->stopThread;
        dsp_unlock();
        if (stop)
            break;
        next.tv_nsec += (long)(1e9 * bufferSize / DSP_SAMPLE_RATE);
        if (next.tv_nsec >= 1000000000L) {
            next.tv_sec += 1;
            next.tv_nsec -= 1000000000L;
        }
        clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL);
        int starts = 0;
        dsp_lock();
        if (!engine->stopThread) {
            starts = engine_read_input(engine, left, right, bufferSize);
            double sum = 0;
            for (int i = 0; i < bufferSize; ++i)
                sum += (double)left[i] * left[i];
            engine->inputLevel = (float)sqrt(sum / bufferSize);
            for (DspNode *node = nodes; node; node = node->next) {
                if (node->engine != engine)
                    continue;
                switch (node->kind) {
                case NODE_INPUT:
                    dsp_ring_write(node->first, node->channel == 1 ? right : left, bufferSize);
                    break;
                case NODE_OUTPUT:
                case NODE_MIXDOWN:
                    dsp_ring_write(node->first, NULL, bufferSize);
                    break;
                case NODE_PRODUCER:
                    dsp_ring_discard(node->first, bufferSize);
                    dsp_ring_discard(node->second, bufferSize);
                    break;
                case NODE_FILE_PRODUCER:
                    if (!node->paused)
                        dsp_audio_file_advance(node->file, bufferSize);
                    break;
                case NODE_RMS:
                case NODE_CLIPPING:
                    meter_update(node, node->channel == 1 ? right : left, bufferSize);
                    break;
                case NODE_MEASUREMENT:
                    if (node->elapsed < node->recordingCount) {
                        size_t count = node->recordingCount - node->elapsed < (size_t)bufferSize
                                           ? node->recordingCount - node->elapsed
                                           : (size_t)bufferSize;
                        memcpy(node->recording + node->elapsed, left, count * sizeof(float));
                    }
                    node->elapsed += bufferSize;
                    break;
                }
            }
            engine->lastProcessTime = dsp_now();
        }
        dsp_unlock();
        if (starts && engine->input.frames)
            dsp_log(0, "Audio input: the file starts playing");
    }
    free(left);
    free(right);
    return NULL;
}

static void engine_stop_thread(DspEngine *engine)
{
    dsp_lock();
    int started = engine->threadStarted;
    engine->stopThread = 1;
    engine->threadStarted = 0;
    dsp_unlock();
    if (started)
        pthread_join(engine->thread, NULL);
}

/* Reads the input file named by PRIVAREN_INPUT_WAV when it names another file than the one read
 * (call under the lock); a file that can't be read leaves the input silent. */
static void engine_load_input(DspEngine *engine)
{
    const char *path = getenv("PRIVAREN_INPUT_WAV");
    if (!path)
        path = "";
    if (!strcmp(path, engine->inputPath))
        return;
    dsp_pcm_free(&engine->input);
    snprintf(engine->inputPath, sizeof engine->inputPath, "%s", path);
    engine->inputPosition = 0;
    engine->inputStarted = 0;
    if (!*path)
        return;
    if (dsp_wav_read_file(path, 0, 0, DSP_SAMPLE_RATE, &engine->input))
        dsp_log(0, "Audio input: %s, %.2f s", path, (double)engine->input.frames / DSP_SAMPLE_RATE);
    else
        dsp_log(1, "Audio input: can't read %s (only 16-bit PCM WAV is read); the input is silent", path);
}

static void engine_run(DspEngine *engine, int bufferSize, const unsigned char *mapping, int count)
{
    engine_stop_thread(engine);
    dsp_lock();
    engine_load_input(engine);
    engine->bufferSize = bufferSize > 0 ? bufferSize : DEFAULT_BUFFER_SIZE;
    engine->channelCount = 0;
    if (mapping) {
        for (int i = 0; i < count && engine->channelCount < 8; ++i)
            if (mapping[i])
                engine->channels[engine->channelCount++] = i;
    } else {
        engine->channels[engine->channelCount++] = 0;
    }
    engine->running = 1;
    engine->reason = REASON_MANUAL;
    engine->stopThread = 0;
    engine->threadStarted = pthread_create(&engine->thread, NULL, engine_thread, engine) == 0;
    dsp_unlock();
    dsp_log(0, "Audio engine started: %s -> %s, %d Hz, buffer %d", INPUT_DEVICE, OUTPUT_DEVICE, DSP_SAMPLE_RATE,
            engine->bufferSize);
    publish_states(engine);
}

static void engine_halt(DspEngine *engine, int reason)
{
    engine_stop_thread(engine);
    dsp_lock();
    engine->running = 0;
    engine->reason = reason;
    dsp_unlock();
    dsp_log(0, "Audio engine stopped");
    publish_states(engine);
}

static void engine_select(DspEngine *engine)
{
    dsp_lock();
    engine->selected = 1;
    dsp_unlock();
    dsp_publish_string(DSP_SUB_SELECTED_DEVICES, engine, selected_json);
}

/* ---- engine ---- */

DSP_EXPORT size_t AudioEngineInit(void)
{
    DspEngine *engine = calloc(1, sizeof *engine);
    engine->masterVolume = 1;
    engine->bufferSize = DEFAULT_BUFFER_SIZE;
    engine->reason = REASON_INITIAL;
    return (size_t)engine;
}

DSP_EXPORT void AudioEngineDestroy(size_t handle)
{
    DspEngine *engine = (DspEngine *)handle;
    if (!engine)
        return;
    engine_stop_thread(engine);
    dsp_lock();
    for (DspNode *node = nodes; node; node = node->next)
        if (node->engine == engine)
            node->engine = NULL;
    dsp_unlock();
    dsp_subscriptions_orphan(engine);
    dsp_pcm_free(&engine->input);
    free(engine);
}

DSP_EXPORT int32_t AudioEngineSampleRate(void) { return DSP_SAMPLE_RATE; }

DSP_EXPORT size_t AudioEngineGetSettingsString(size_t handle, DspCallbacks callbacks)
{
    DspEngine *engine = (DspEngine *)handle;
    char settings[256];
    dsp_lock();
    snprintf(settings, sizeof settings,
             "{\"DeviceType\":\"" DEVICE_TYPE "\",\"InputDevice\":\"" INPUT_DEVICE "\",\"OutputDevice\":\"" OUTPUT_DEVICE
             "\",\"BufferSize\":%d}",
             engine->bufferSize);
    dsp_unlock();
    dsp_complete_string(callbacks, settings);
    return dsp_disposable_noop();
}

/* The three names are taken as given; there is only one device of each kind to select. */
DSP_EXPORT size_t AudioEngineSelectDevices(size_t handle, DspCallbacks callbacks, const char *inputDeviceName,
                                           const char *outputDeviceName, const char *settings)
{
    (void)inputDeviceName;
    (void)outputDeviceName;
    (void)settings;
    engine_select((DspEngine *)handle);
    dsp_complete_unit(callbacks);
    return dsp_disposable_noop();
}

DSP_EXPORT size_t AudioEngineStart(size_t handle, DspCallbacks callbacks, int32_t bufferSize,
                                   const unsigned char *inputMapping, int32_t count)
{
    DspEngine *engine = (DspEngine *)handle;
    dsp_lock();
    int selected = engine->selected;
    dsp_unlock();
    if (!selected) {
        dsp_fail(callbacks, "No audio devices selected");
        return dsp_disposable_noop();
    }
    engine_run(engine, bufferSize, inputMapping, count);
    dsp_complete_unit(callbacks);
    return dsp_disposable_noop();
}

DSP_EXPORT size_t AudioEngineStartWithDefaults(size_t handle, DspCallbacks callbacks, int32_t onlyDefaultDevices)
{
    (void)onlyDefaultDevices;
    DspEngine *engine = (DspEngine *)handle;
    engine_select(engine);
    engine_run(engine, DEFAULT_BUFFER_SIZE, NULL, 0);
    dsp_complete_unit(callbacks);
    return dsp_disposable_noop();
}

/* Takes the buffer size from the settings string when it names one; the devices are the only ones. */
DSP_EXPORT size_t AudioEngineStartFromSettingsString(size_t handle, DspCallbacks callbacks, const char *settings)
{
    DspEngine *engine = (DspEngine *)handle;
    int bufferSize = DEFAULT_BUFFER_SIZE;
    const char *field = settings ? strstr(settings, "\"BufferSize\":") : NULL;
    if (field && atoi(field + 13) > 0)
        bufferSize = atoi(field + 13);
    engine_select(engine);
    engine_run(engine, bufferSize, NULL, 0);
    dsp_complete_unit(callbacks);
    return dsp_disposable_noop();
}

DSP_EXPORT size_t AudioEngineStop(size_t handle, DspCallbacks callbacks)
{
    engine_halt((DspEngine *)handle, REASON_MANUAL);
    dsp_complete_unit(callbacks);
    return dsp_disposable_noop();
}

DSP_EXPORT size_t AudioEnginePause(size_t handle, DspCallbacks callbacks)
{
    engine_halt((DspEngine *)handle, REASON_MANUAL);
    dsp_complete_unit(callbacks);
    return dsp_disposable_noop();
}

DSP_EXPORT size_t AudioEngineResume(size_t handle, DspCallbacks callbacks)
{
    DspEngine *engine = (DspEngine *)handle;
    dsp_lock();
    int selected = engine->selected, bufferSize = engine->bufferSize, count = engine->channelCount;
    unsigned char mapping[8] = {0};
    for (int i = 0; i < count; ++i)
        if (engine->channels[i] < 8)
            mapping[engine->channels[i]] = 1;
    dsp_unlock();
    if (selected)
        engine_run(engine, bufferSize, mapping, 8);
    dsp_complete_unit(callbacks);
    return dsp_disposable_noop();
}

/* The persistent observables send the current value at once and every change after it. */
DSP_EXPORT size_t AudioEngineSelectedDevices(size_t handle, DspCallbacks callbacks)
{
    DspEngine *engine = (DspEngine *)handle;
    size_t subscription = dsp_subscribe(DSP_SUB_SELECTED_DEVICES, engine, callbacks);
    dsp_lock();
    int selected = engine->selected;
    dsp_unlock();
    if (selected && callbacks.onNext)
        callbacks.onNext(callbacks.id, dsp_string_pointer(selected_json));
    return subscription;
}

static size_t subscribe_state(DspEngine *engine, DspCallbacks callbacks, int input)
{
    size_t subscription = dsp_subscribe(input ? DSP_SUB_INPUT_STATE : DSP_SUB_OUTPUT_STATE, engine, callbacks);
    char json[256];
    dsp_lock();
    state_json(engine, input, json, sizeof json);
    dsp_unlock();
    if (callbacks.onNext)
        callbacks.onNext(callbacks.id, dsp_string_pointer(json));
    return subscription;
}

DSP_EXPORT size_t AudioEngineInputState(size_t handle, DspCallbacks callbacks)
{
    return subscribe_state((DspEngine *)handle, callbacks, 1);
}

DSP_EXPORT size_t AudioEngineOutputState(size_t handle, DspCallbacks callbacks)
{
    return subscribe_state((DspEngine *)handle, callbacks, 0);
}

DSP_EXPORT size_t AudioEngineDeviceTypes(size_t handle, DspCallbacks callbacks)
{
    (void)handle;
    dsp_complete_string(callbacks, device_type_json);
    return dsp_disposable_noop();
}

DSP_EXPORT int64_t AudioEnginePreviousInputProcessTime(size_t handle)
{
    DspEngine *engine = (DspEngine *)handle;
    dsp_lock();
    int64_t time = engine->lastProcessTime;
    dsp_unlock();
    return time;
}

DSP_EXPORT int64_t AudioEnginePreviousOutputProcessTime(size_t handle)
{
    return AudioEnginePreviousInputProcessTime(handle);
}

/* Stops both devices as the watchdog would after a failure. */
DSP_EXPORT void AudioEngineSimulateFailure(size_t handle)
{
    dsp_log(1, "Audio engine: simulated failure");
    engine_halt((DspEngine *)handle, REASON_WATCHDOG);
}

DSP_EXPORT float AudioEngineGetMasterVolume(size_t handle) { return ((DspEngine *)handle)->masterVolume; }

DSP_EXPORT void AudioEngineSetMasterVolume(size_t handle, float volume) { ((DspEngine *)handle)->masterVolume = volume; }

/* The RMS of the latest buffer of input channel 0. */
DSP_EXPORT float AudioEngineGetInputLevel(size_t handle)
{
    DspEngine *engine = (DspEngine *)handle;
    dsp_lock();
    float level = engine->inputLevel;
    dsp_unlock();
    return level;
}

DSP_EXPORT void AudioEngineEnableInputMonitoring(size_t handle, int32_t enabled)
{
    ((DspEngine *)handle)->inputMonitoring = enabled != 0;
}

DSP_EXPORT int32_t AudioEngineInputMonitoringEnabled(size_t handle) { return ((DspEngine *)handle)->inputMonitoring; }

DSP_EXPORT void AudioEngineApplyOutputLimiterSettings(size_t handle, DspLimiterSettings settings)
{
    ((DspEngine *)handle)->limiter = settings;
}

/* ---- consumers and producers ---- */

static size_t add_node(int kind, size_t engine, DspRingBuffer *first, DspRingBuffer *second, void *file,
                       int channel)
{
    DspNode *node = calloc(1, sizeof *node);
    node->kind = kind;
    node->channel = channel;
    node->engine = (DspEngine *)engine;
    node->first = first;
    node->second = second;
    node->file = file;
    node->volume = 1;
    if (first)
        dsp_ring_retain(first);
    if (second)
        dsp_ring_retain(second);
    dsp_lock();
    node->next = nodes;
    nodes = node;
    dsp_unlock();
    return (size_t)node;
}

static void remove_node(size_t handle)
{
    DspNode *node = (DspNode *)handle;
    if (!node)
        return;
    dsp_lock();
    for (DspNode **link = &nodes; *link; link = &(*link)->next)
        if (*link == node) {
            *link = node->next;
            break;
        }
    dsp_unlock();
    if (node->first)
        dsp_ring_release(node->first);
    if (node->second)
        dsp_ring_release(node->second);
    free(node);
}

DSP_EXPORT size_t AudioEngineAddBufferProducer(size_t engine, size_t inputBuffer, size_t outputBuffer)
{
    return add_node(NODE_PRODUCER, engine, (DspRingBuffer *)inputBuffer, (DspRingBuffer *)outputBuffer, NULL, 0);
}

DSP_EXPORT void AudioEngineRemoveBufferProducer(size_t producer) { remove_node(producer); }

DSP_EXPORT void AudioEngineSetBufferProducerFilter(size_t converter, size_t filter)
{
    dsp_lock();
    ((DspNode *)converter)->filter = filter;
    dsp_unlock();
}

/* The slot is the input channel the consumer records (0 left, 1 right). */
DSP_EXPORT size_t AudioEngineAddBufferConsumer(size_t engine, size_t buffer, int32_t slot)
{
    return add_node(NODE_INPUT, engine, (DspRingBuffer *)buffer, NULL, NULL, slot);
}

DSP_EXPORT void AudioEngineRemoveBufferConsumer(size_t consumer) { remove_node(consumer); }

DSP_EXPORT size_t AudioEngineAddOutputConsumer(size_t engine, size_t buffer, int32_t slot)
{
    (void)slot;
    return add_node(NODE_OUTPUT, engine, (DspRingBuffer *)buffer, NULL, NULL, 0);
}

DSP_EXPORT void AudioEngineRemoveOutputConsumer(size_t consumer) { remove_node(consumer); }

DSP_EXPORT size_t AudioEngineAddMixdownConsumer(size_t engine, size_t buffer)
{
    return add_node(NODE_MIXDOWN, engine, (DspRingBuffer *)buffer, NULL, NULL, 0);
}

DSP_EXPORT void AudioEngineRemoveMixdownConsumer(size_t consumer) { remove_node(consumer); }

DSP_EXPORT size_t AudioDriverAddAudioFileProducer(size_t engine, size_t file)
{
    return add_node(NODE_FILE_PRODUCER, engine, NULL, NULL, (void *)file, 0);
}

DSP_EXPORT void AudioDriverRemoveAudioFileProducer(size_t producer) { remove_node(producer); }

DSP_EXPORT void AudioDriverAudioFileProducerPause(size_t producer, int32_t paused)
{
    dsp_lock();
    ((DspNode *)producer)->paused = paused != 0;
    dsp_unlock();
}

DSP_EXPORT void AudioDriverAudioFileProducerSetVolume(size_t producer, float volume)
{
    dsp_lock();
    ((DspNode *)producer)->volume = volume;
    dsp_unlock();
}

/* ---- feedback ---- */

DSP_EXPORT int32_t AudioDriverFeedbackDetected(size_t nativeHandle)
{
    (void)nativeHandle;
    return 0;
}

DSP_EXPORT size_t AudioEngineFeedbackDetectorSubscribe(size_t engine, DspCallbacks instance)
{
    return dsp_subscribe(DSP_SUB_FEEDBACK, (void *)engine, instance);
}

/* ---- effects: settings are kept, the output is silence ---- */

typedef struct {
    size_t engine;
    int enabled;
    float volume, gain, highPass, lowPass, volumeMultiplier, noiseFloor;
    float reverb[6];
} DspEffect;

static size_t effect_init(size_t engine)
{
    DspEffect *effect = calloc(1, sizeof *effect);
    effect->engine = engine;
    effect->volume = effect->volumeMultiplier = 1;
    return (size_t)effect;
}

static void effect_destroy(size_t instance) { free((void *)instance); }
static void effect_enable(size_t instance) { ((DspEffect *)instance)->enabled = 1; }

DSP_EXPORT size_t TubeAmpInit(size_t engine) { return effect_init(engine); }
DSP_EXPORT void EnableTubeAmp(size_t instance) { effect_enable(instance); }
DSP_EXPORT void TubeAmpDestroy(size_t instance) { effect_destroy(instance); }
DSP_EXPORT void TubeAmpSetVolume(size_t instance, float volume) { ((DspEffect *)instance)->volume = volume; }
DSP_EXPORT void TubeAmpSetGain(size_t instance, float gain) { ((DspEffect *)instance)->gain = gain; }
DSP_EXPORT void TubeAmpSetHPFreq(size_t instance, float frequency) { ((DspEffect *)instance)->highPass = frequency; }
DSP_EXPORT void TubeAmpSetLPFreq(size_t instance, float frequency) { ((DspEffect *)instance)->lowPass = frequency; }
DSP_EXPORT void TubeAmpSetVolumeMultiplier(size_t instance, float volume) { ((DspEffect *)instance)->volumeMultiplier = volume; }
DSP_EXPORT void TubeAmpSetNoiseFloor(size_t instance, float level) { ((DspEffect *)instance)->noiseFloor = level; }

DSP_EXPORT size_t FeedthroughInit(size_t engine) { return effect_init(engine); }
DSP_EXPORT void FeedthroughDestroy(size_t instance) { effect_destroy(instance); }
DSP_EXPORT void EnableFeedthrough(size_t instance) { effect_enable(instance); }
DSP_EXPORT void FeedthroughSetVolume(size_t instance, float volume) { ((DspEffect *)instance)->volume = volume; }
DSP_EXPORT void FeedthroughSetVolumeMultiplier(size_t instance, float volume) { ((DspEffect *)instance)->volumeMultiplier = volume; }
DSP_EXPORT void FeedthroughSetNoiseFloor(size_t instance, float level) { ((DspEffect *)instance)->noiseFloor = level; }

/* AudioEffectsManager's reverb Parameters: six floats. */
typedef struct {
    float roomSize, damping, wetLevel, dryLevel, width, freezeMode;
} DspReverbParameters;

DSP_EXPORT size_t FeedthroughReverbInit(size_t engine) { return effect_init(engine); }
DSP_EXPORT void FeedthroughReverbDestroy(size_t instance) { effect_destroy(instance); }
DSP_EXPORT void EnableFeedthroughReverb(size_t instance) { effect_enable(instance); }
DSP_EXPORT void FeedthroughReverbSetParameters(size_t instance, DspReverbParameters parameters)
{
    memcpy(((DspEffect *)instance)->reverb, &parameters, sizeof parameters);
}
DSP_EXPORT void FeedthroughReverbSetVolume(size_t instance, float volume) { ((DspEffect *)instance)->volume = volume; }
DSP_EXPORT void FeedthroughReverbSetVolumeMultiplier(size_t instance, float volume) { ((DspEffect *)instance)->volumeMultiplier = volume; }
DSP_EXPORT void FeedthroughReverbSetNoiseFloor(size_t instance, float level) { ((DspEffect *)instance)->noiseFloor = level; }

/* ---- synths: notes are accepted, the output is silence ---- */

typedef struct {
    size_t engine;
    int enabled;
    float sensitivity, volume;
    DspLimiterSettings limiter;
} DspSynth;

DSP_EXPORT size_t SynthInitSF(size_t engineHandle, const char *filename, int32_t bank, int32_t polyphony)
{
    (void)filename;
    (void)bank;
    (void)polyphony;
    DspSynth *synth = calloc(1, sizeof *synth);
    synth->engine = engineHandle;
    synth->volume = 1;
    return (size_t)synth;
}

DSP_EXPORT void SynthDestroy(size_t handle) { free((void *)handle); }

DSP_EXPORT void SynthPlayMidiNote(size_t handle, int32_t channel, int32_t midiNote, float delay, float duration, float volume)
{
    (void)handle; (void)channel; (void)midiNote; (void)delay; (void)duration; (void)volume;
}

DSP_EXPORT void SynthPitchBend(size_t handle, int32_t channel, float bend) { (void)handle; (void)channel; (void)bend; }

DSP_EXPORT void SynthNoteOn(size_t handle, int32_t channel, int32_t midiNote, float velocity)
{
    (void)handle; (void)channel; (void)midiNote; (void)velocity;
}

DSP_EXPORT void SynthAllNotesOff(size_t handle, int32_t channel) { (void)handle; (void)channel; }

/* Reports the new synth's handle, then completes. */
DSP_EXPORT size_t PlayerSynthInitAsync(size_t audioEngineHandle, const char *dataSetPath, float pluckingAmplification,
                                       DspCallbacks callbacks)
{
    (void)dataSetPath;
    (void)pluckingAmplification;
    DspSynth *synth = calloc(1, sizeof *synth);
    synth->engine = audioEngineHandle;
    synth->enabled = 1;
    synth->volume = 1;
    if (callbacks.onNext)
        callbacks.onNext(callbacks.id, (size_t)synth);
    if (callbacks.onCompleted)
        callbacks.onCompleted(callbacks.id);
    return dsp_disposable_noop();
}

DSP_EXPORT void PlayerSynthDestroy(size_t handle) { free((void *)handle); }
DSP_EXPORT void PlayerSynthApplyLimiterSettings(size_t handle, DspLimiterSettings settings) { ((DspSynth *)handle)->limiter = settings; }
DSP_EXPORT void PlayerSynthSetEnabled(size_t handle, int32_t enabled) { ((DspSynth *)handle)->enabled = enabled != 0; }
DSP_EXPORT void PlayerSynthSetSensitivity(size_t handle, float sensitivity) { ((DspSynth *)handle)->sensitivity = sensitivity; }
DSP_EXPORT void PlayerSynthSetVolume(size_t handle, float volume) { ((DspSynth *)handle)->volume = volume; }

/* ---- metering of the input: RMS with attack and release, clipping with hold times ---- */

DSP_EXPORT size_t RmsMonitorInit(size_t engine, int32_t channel, double attackTime, double releaseTime)
{
    DspNode *node = (DspNode *)add_node(NODE_RMS, engine, NULL, NULL, NULL, channel);
    dsp_lock();
    node->attack = attackTime;
    node->release = releaseTime;
    dsp_unlock();
    return (size_t)node;
}

DSP_EXPORT void RmsMonitorDestroy(size_t instance) { remove_node(instance); }

DSP_EXPORT float RmsMonitorLevel(size_t instance)
{
    dsp_lock();
    float level = (float)sqrt(((DspNode *)instance)->meanSquare);
    dsp_unlock();
    return level;
}

DSP_EXPORT float RmsMonitorPeak(size_t instance)
{
    dsp_lock();
    float peak = ((DspNode *)instance)->peak;
    dsp_unlock();
    return peak;
}

/* The envelope (peaks decaying with tauDecay) clips once it has stayed at the threshold or above for
 * durationOn and stops once it has stayed below for durationOff; durationSilence is kept unused. */
DSP_EXPORT size_t ClippingDetectorInit(size_t engine, int32_t channel, float thresholdLinear, double tauDecay,
                                       double durationOn, double durationOff, double durationSilence)
{
    (void)durationSilence;
    DspNode *node = (DspNode *)add_node(NODE_CLIPPING, engine, NULL, NULL, NULL, channel);
    dsp_lock();
    node->threshold = thresholdLinear;
    node->attack = tauDecay;
    node->on = durationOn;
    node->off = durationOff;
    dsp_unlock();
    return (size_t)node;
}

DSP_EXPORT void ClippingDetectorDestroy(size_t instance) { remove_node(instance); }

DSP_EXPORT int32_t ClippingDetectorIsClipping(size_t instance)
{
    dsp_lock();
    int clipping = ((DspNode *)instance)->clipping;
    dsp_unlock();
    return clipping;
}

/* ---- synced measurement: plays the input while recording the microphone (input channel 0) into the
 * output from the engine's next buffer on; the output plays nothing, so what is recorded is what the input
 * device delivers (the input file, if any); done once the engine has run the longer of the two ---- */

DSP_EXPORT size_t SyncedMeasurementInit(size_t engineHandle, const float *input, size_t inputOffset, size_t inputCount,
                                        float *output, size_t outputOffset, size_t outputCount)
{
    (void)input;
    (void)inputOffset;
    if (output)
        memset(output + outputOffset, 0, outputCount * sizeof(float));
    size_t handle = add_node(NODE_MEASUREMENT, 0, NULL, NULL, NULL, 0);
    DspNode *node = (DspNode *)handle;
    dsp_lock();
    node->recording = output ? output + outputOffset : NULL;
    node->recordingCount = output ? outputCount : 0;
    node->length = inputCount > outputCount ? inputCount : outputCount;
    node->engine = (DspEngine *)engineHandle;
    dsp_unlock();
    return handle;
}

DSP_EXPORT void SyncedMeasurementDestroy(size_t handle) { remove_node(handle); }

DSP_EXPORT int32_t SyncedMeasurementIsDone(size_t handle)
{
    DspNode *node = (DspNode *)handle;
    dsp_lock();
    int done = node->elapsed >= node->length;
    dsp_unlock();
    return done;
}

/* ---- Android-only hooks, reached on every platform: no device model; the output's parameters ---- */

DSP_EXPORT NativeStringHandle DeviceId(void)
{
    NativeStringHandle none = {0, NULL, NULL, 0};
    return none;
}

/* The output's parameters as AndroidAudioManager reads them ({ outputType, volume, isMuted }): the device's audio
 * route (the setting PRIVAREN_AUDIO_ROUTE: BluetoothA2dp, Speaker, WiredHeadset, WiredHeadsetWithMic, HDMI, in the
 * order of the managed OutputType; WiredHeadsetWithMic is what an instrument cable on the headset jack reports), the
 * speaker (type 1) without it, at half volume, not muted; reported once on subscription, as they never change. */
DSP_EXPORT size_t AudioOutputParametersSubscribe(DspCallbacks callbacks)
{
    static const char *routes[] = {"BluetoothA2dp", "Speaker", "WiredHeadset", "WiredHeadsetWithMic", "HDMI"};
    struct {
        int32_t outputType;
        float volume;
        uint8_t isMuted;
    } parameters = {1, 0.5f, 0};
    const char *route = getenv("PRIVAREN_AUDIO_ROUTE");
    for (int i = 0; route && i < 5; i++)
        if (strcmp(route, routes[i]) == 0)
            parameters.outputType = i;
    size_t subscription = dsp_subscribe(DSP_SUB_OUTPUT_PARAMETERS, NULL, callbacks);
    if (callbacks.onNext)
        callbacks.onNext(callbacks.id, (size_t)&parameters);
    return subscription;
}
