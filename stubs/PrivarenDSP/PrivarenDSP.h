/* Stand-in for the game's native audio library PrivarenDSP (not in the sources): the shared types and
 * helpers of the C files in this folder. Each exported function has the C signature that the game's
 * managed [DllImport("PrivarenDSP")] declaration marshals to on Linux x64: bool is a 4-byte int unless
 * marked U1, UIntPtr is size_t, structs go by value with their managed layout. */
#ifndef PRIVAREN_DSP_H
#define PRIVAREN_DSP_H

#include <stddef.h>
#include <stdint.h>

#define DSP_EXPORT __attribute__((visibility("default")))

/* Helpers shared by the C files stay out of the exported names. */
#pragma GCC visibility push(hidden)

/* NativeString.Handle: Pack=1 { size_t size; data; unused; U1 allocated }. size counts the terminator. */
typedef struct __attribute__((packed)) {
    size_t size;
    const char *data;
    void *unused;
    uint8_t allocated;
} NativeStringHandle;

/* NativeObservable.Callbacks: { int id; onNext(int, size_t data); onCompleted(int); onError(int, handle) }. */
typedef struct {
    int32_t id;
    void (*onNext)(int32_t id, size_t data);
    void (*onCompleted)(int32_t id);
    void (*onError)(int32_t id, NativeStringHandle message);
} DspCallbacks;

/* NativeFileRegion.Handle: Pack=1 { byte[] filename (a C string); size_t offset; size_t size }. */
typedef struct __attribute__((packed)) {
    const char *filename;
    size_t offset;
    size_t size;
} DspFileRegion;

/* Limiter settings of the engine and the player synth: { thresholdDB, attackMs, releaseMs }. */
typedef struct {
    float thresholdDB;
    float attackMs;
    float releaseMs;
} DspLimiterSettings;

/* One lock for all shared state (recursive: managed callbacks may call back in). */
void dsp_lock(void);
void dsp_unlock(void);

/* Strings. */
NativeStringHandle dsp_string_make(const char *text);   /* heap copy, allocated = 1 */
size_t dsp_string_pointer(const char *text);            /* heap handle holding a heap copy */
size_t dsp_string_list_make(const char *const *items, int count);

/* Disposables: what the observable subscriptions return; DisposableDestroy calls destroy. */
typedef struct DspDisposable {
    void (*destroy)(struct DspDisposable *self);
} DspDisposable;
size_t dsp_disposable_noop(void);
DSP_EXPORT void DisposableDestroy(size_t disposable, int32_t wait);

/* Subscriptions: kinds of persistent native observables. */
enum {
    DSP_SUB_INPUT_STATE = 1,
    DSP_SUB_OUTPUT_STATE,
    DSP_SUB_SELECTED_DEVICES,
    DSP_SUB_FEEDBACK,
    DSP_SUB_ANALYTICS,
    DSP_SUB_OUTPUT_PARAMETERS,
    DSP_SUB_MIDI_DEVICES
};
size_t dsp_subscribe(int kind, void *owner, DspCallbacks callbacks);
/* Sends text (as a heap string handle pointer) to every live subscription of kind and owner. */
void dsp_publish_string(int kind, void *owner, const char *text);
/* Forgets the owner of its subscriptions (owner destroyed before the subscriptions). */
void dsp_subscriptions_orphan(void *owner);

/* One-shot observable answers. */
void dsp_complete_unit(DspCallbacks callbacks);
void dsp_complete_string(DspCallbacks callbacks, const char *text);
void dsp_fail(DspCallbacks callbacks, const char *message);

/* Log hooks (SetUnityLoggingFunctions): level 0 info, 1 warning, 2 error. */
void dsp_log(int level, const char *format, ...) __attribute__((format(printf, 2, 3)));

/* DSP clock in nanoseconds. */
int64_t dsp_now(void);

/* The MIDI file starts again from its beginning now (midi.c; the engine calls it, under the lock, when it
 * starts listening again). */
void dsp_midi_restart(void);

/* Engine sample rate. */
#define DSP_SAMPLE_RATE 48000

/* Ring buffers (ringbuffer.c), used by the engine's consumers and producers. */
typedef struct DspRingBuffer DspRingBuffer;
void dsp_ring_retain(DspRingBuffer *ring);
void dsp_ring_release(DspRingBuffer *ring);
/* Appends count samples (zeros when samples is NULL) as far as there is room; returns how many. */
int dsp_ring_write(DspRingBuffer *ring, const float *samples, int count);
int dsp_ring_discard(DspRingBuffer *ring, int count);

/* In-place complex FFT without scaling (vector.c): sign -1 forward, +1 inverse; any n. */
void dsp_fft(double *re, double *im, int n, int sign);

/* 16-bit PCM WAV (audio.c): decoded to float channels at rate; returns 0 on anything else. */
typedef struct {
    int channels;
    int rate;
    int frames;
    float *left;
    float *right;
} DspPcm;
int dsp_wav_decode(const unsigned char *bytes, size_t length, int rate, DspPcm *out);
int dsp_wav_read_file(const char *path, size_t offset, size_t size, int rate, DspPcm *out);
void dsp_pcm_free(DspPcm *pcm);
/* Advances a file that an engine producer plays (audio.c; call under the lock). */
void dsp_audio_file_advance(void *file, int frames);

#pragma GCC visibility pop

#endif
