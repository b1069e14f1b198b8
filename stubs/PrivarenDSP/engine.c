/* Stand-in for PrivarenDSP (the game's native audio library): the audio engine (AudioEngine) and what
 * hangs on it. The engine has one silent input device and one output device that plays nothing. Once
 * started, a thread runs its buffers in real time: input, output and mixdown consumers get silence,
 * producers' samples are taken and dropped, files played by a producer advance. States, selected
 * devices, device types and settings go to the managed side as JSON, as the wrappers expect. Effects,
 * synths and reverb take their settings and make silence; metering of the silent input reads zero and
 * never clips; no feedback is detected; MIDI has no devices. */
#include "PrivarenDSP.h"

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
} DspEngine;

enum { NODE_INPUT, NODE_OUTPUT, NODE_MIXDOWN, NODE_PRODUCER, NODE_FILE_PRODUCER };

typedef struct DspNode {
    int kind;
    DspEngine *engine;
    DspRingBuffer *first;
    DspRingBuffer *second;
    void *file;
    int paused;
    float volume;
    size_t filter;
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

static void *engine_thread(void *argument)
{
    DspEngine *engine = argument;
    for (;;) {
        dsp_lock();
        int bufferSize = engine->bufferSize, stop = engine->stopThread;
        dsp_unlock();
        if (stop)
            break;
        struct timespec period = {0, (long)(1e9 * bufferSize / DSP_SAMPLE_RATE)};
        nanosleep(&period, NULL);
        dsp_lock();
        if (!engine->stopThread) {
            for (DspNode *node = nodes; node; node = node->next) {
                if (node->engine != engine)
                    continue;
                switch (node->kind) {
                case NODE_INPUT:
                case NODE_OUTPUT:
                case NODE_MIXDOWN:
                    dsp_ring_write_zeros(node->first, bufferSize);
                    break;
                case NODE_PRODUCER:
                    dsp_ring_discard(node->first, bufferSize);
                    dsp_ring_discard(node->second, bufferSize);
                    break;
                case NODE_FILE_PRODUCER:
                    if (!node->paused)
                        dsp_audio_file_advance(node->file, bufferSize);
                    break;
                }
            }
            engine->lastProcessTime = dsp_now();
        }
        dsp_unlock();
    }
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

static void engine_run(DspEngine *engine, int bufferSize, const unsigned char *mapping, int count)
{
    engine_stop_thread(engine);
    dsp_lock();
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

/* The input is silent. */
DSP_EXPORT float AudioEngineGetInputLevel(size_t handle)
{
    (void)handle;
    return 0;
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

static size_t add_node(int kind, size_t engine, DspRingBuffer *first, DspRingBuffer *second, void *file)
{
    DspNode *node = calloc(1, sizeof *node);
    node->kind = kind;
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
    return add_node(NODE_PRODUCER, engine, (DspRingBuffer *)inputBuffer, (DspRingBuffer *)outputBuffer, NULL);
}

DSP_EXPORT void AudioEngineRemoveBufferProducer(size_t producer) { remove_node(producer); }

DSP_EXPORT void AudioEngineSetBufferProducerFilter(size_t converter, size_t filter)
{
    dsp_lock();
    ((DspNode *)converter)->filter = filter;
    dsp_unlock();
}

DSP_EXPORT size_t AudioEngineAddBufferConsumer(size_t engine, size_t buffer, int32_t slot)
{
    (void)slot;
    return add_node(NODE_INPUT, engine, (DspRingBuffer *)buffer, NULL, NULL);
}

DSP_EXPORT void AudioEngineRemoveBufferConsumer(size_t consumer) { remove_node(consumer); }

DSP_EXPORT size_t AudioEngineAddOutputConsumer(size_t engine, size_t buffer, int32_t slot)
{
    (void)slot;
    return add_node(NODE_OUTPUT, engine, (DspRingBuffer *)buffer, NULL, NULL);
}

DSP_EXPORT void AudioEngineRemoveOutputConsumer(size_t consumer) { remove_node(consumer); }

DSP_EXPORT size_t AudioEngineAddMixdownConsumer(size_t engine, size_t buffer)
{
    return add_node(NODE_MIXDOWN, engine, (DspRingBuffer *)buffer, NULL, NULL);
}

DSP_EXPORT void AudioEngineRemoveMixdownConsumer(size_t consumer) { remove_node(consumer); }

DSP_EXPORT size_t AudioDriverAddAudioFileProducer(size_t engine, size_t file)
{
    return add_node(NODE_FILE_PRODUCER, engine, NULL, NULL, (void *)file);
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

/* ---- metering of the (silent) input ---- */

typedef struct {
    size_t engine;
    int channel;
} DspMeter;

static size_t meter_init(size_t engine, int channel)
{
    DspMeter *meter = calloc(1, sizeof *meter);
    meter->engine = engine;
    meter->channel = channel;
    return (size_t)meter;
}

DSP_EXPORT size_t RmsMonitorInit(size_t engine, int32_t channel, double attackTime, double releaseTime)
{
    (void)attackTime;
    (void)releaseTime;
    return meter_init(engine, channel);
}

DSP_EXPORT void RmsMonitorDestroy(size_t instance) { free((void *)instance); }
DSP_EXPORT float RmsMonitorLevel(size_t instance) { (void)instance; return 0; }
DSP_EXPORT float RmsMonitorPeak(size_t instance) { (void)instance; return 0; }

DSP_EXPORT size_t ClippingDetectorInit(size_t engine, int32_t channel, float thresholdLinear, double tauDecay,
                                       double durationOn, double durationOff, double durationSilence)
{
    (void)thresholdLinear; (void)tauDecay; (void)durationOn; (void)durationOff; (void)durationSilence;
    return meter_init(engine, channel);
}

DSP_EXPORT void ClippingDetectorDestroy(size_t instance) { free((void *)instance); }
DSP_EXPORT int32_t ClippingDetectorIsClipping(size_t instance) { (void)instance; return 0; }

/* ---- synced measurement: plays the input while recording the (silent) microphone into the output;
 * done once the longer of the two has passed in real time ---- */

typedef struct {
    int64_t start;
    int64_t duration;
} DspMeasurement;

DSP_EXPORT size_t SyncedMeasurementInit(size_t engineHandle, const float *input, size_t inputOffset, size_t inputCount,
                                        float *output, size_t outputOffset, size_t outputCount)
{
    (void)engineHandle;
    (void)input;
    (void)inputOffset;
    DspMeasurement *measurement = calloc(1, sizeof *measurement);
    if (output)
        memset(output + outputOffset, 0, outputCount * sizeof(float));
    size_t longer = inputCount > outputCount ? inputCount : outputCount;
    measurement->start = dsp_now();
    measurement->duration = (int64_t)(1e9 * (double)longer / DSP_SAMPLE_RATE);
    return (size_t)measurement;
}

DSP_EXPORT void SyncedMeasurementDestroy(size_t handle) { free((void *)handle); }

DSP_EXPORT int32_t SyncedMeasurementIsDone(size_t handle)
{
    DspMeasurement *measurement = (DspMeasurement *)handle;
    return dsp_now() - measurement->start >= measurement->duration;
}

/* ---- MIDI: supported, but there are no devices and no events ---- */

DSP_EXPORT int32_t DeviceSupportsMidi(void) { return 1; }

DSP_EXPORT size_t MidiDeviceObserverInit(void) { return dsp_disposable_noop(); }

DSP_EXPORT void MidiDeviceObserverDestroy(size_t instance)
{
    dsp_subscriptions_orphan((void *)instance);
    DisposableDestroy(instance, 0);
}

/* Sends one snapshot { devices, added, removed } of empty string lists (the managed side frees them). */
DSP_EXPORT size_t MidiDeviceObserverSubscribe(size_t instance, DspCallbacks callbacks)
{
    size_t subscription = dsp_subscribe(DSP_SUB_MIDI_DEVICES, (void *)instance, callbacks);
    struct {
        size_t devices, added, removed;
    } snapshot = {dsp_string_list_make(NULL, 0), dsp_string_list_make(NULL, 0), dsp_string_list_make(NULL, 0)};
    if (callbacks.onNext)
        callbacks.onNext(callbacks.id, (size_t)&snapshot);
    return subscription;
}

DSP_EXPORT size_t MidiConsumerInit(void) { return dsp_disposable_noop(); }
DSP_EXPORT void MidiConsumerDestroy(size_t handle) { DisposableDestroy(handle, 0); }

DSP_EXPORT int32_t MidiConsumerPop(size_t handle, void *events, size_t eventsOff, size_t eventsLen)
{
    (void)handle; (void)events; (void)eventsOff; (void)eventsLen;
    return 0;
}

/* ---- Android-only hooks, reached on every platform: no device model, no output changes ---- */

DSP_EXPORT NativeStringHandle DeviceId(void)
{
    NativeStringHandle none = {0, NULL, NULL, 0};
    return none;
}

DSP_EXPORT size_t AudioOutputParametersSubscribe(DspCallbacks callbacks)
{
    return dsp_subscribe(DSP_SUB_OUTPUT_PARAMETERS, NULL, callbacks);
}
