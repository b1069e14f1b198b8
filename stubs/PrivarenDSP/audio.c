/* Stand-in for PrivarenDSP (the game's native audio library): audio files (NativeAudioFile) and clips
 * (AudioClips, NativeAudioClip). The only format decoded is 16-bit PCM WAV (mono or stereo, other rates
 * converted linearly to the rate asked for); any other file reports that it can't be decoded by
 * returning a zero handle. Clips keep their play position by the DSP clock; no sound is made. */
#include "PrivarenDSP.h"

#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* ---- 16-bit PCM WAV ---- */

static uint32_t read_u32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint16_t read_u16(const unsigned char *p) { return (uint16_t)(p[0] | p[1] << 8); }

static float *convert_rate(const float *in, int frames, int from, int to, int *outFrames)
{
    int count = (int)((double)frames * to / from);
    float *out = calloc(count > 0 ? count : 1, sizeof(float));
    for (int i = 0; i < count; ++i) {
        double position = (double)i * from / to;
        int index = (int)position;
        double fraction = position - index;
        float a = in[index < frames ? index : frames - 1];
        float b = in[index + 1 < frames ? index + 1 : frames - 1];
        out[i] = (float)(a + (b - a) * fraction);
    }
    *outFrames = count;
    return out;
}

int dsp_wav_decode(const unsigned char *bytes, size_t length, int rate, DspPcm *out)
{
    memset(out, 0, sizeof *out);
    if (length < 12 || memcmp(bytes, "RIFF", 4) || memcmp(bytes + 8, "WAVE", 4))
        return 0;
    int channels = 0, sourceRate = 0, bits = 0, format = 0;
    const unsigned char *data = NULL;
    size_t dataLength = 0;
    for (size_t at = 12; at + 8 <= length;) {
        uint32_t chunkLength = read_u32(bytes + at + 4);
        const unsigned char *chunk = bytes + at + 8;
        size_t available = length - (at + 8);
        if (!memcmp(bytes + at, "fmt ", 4) && chunkLength >= 16 && available >= 16) {
            format = read_u16(chunk);
            channels = read_u16(chunk + 2);
            sourceRate = (int)read_u32(chunk + 4);
            bits = read_u16(chunk + 14);
            if (format == 0xFFFE && chunkLength >= 26 && available >= 26)
                format = read_u16(chunk + 24); /* extensible: the sub-format's first two bytes */
        } else if (!memcmp(bytes + at, "data", 4)) {
            data = chunk;
            dataLength = chunkLength < available ? chunkLength : available;
        }
        at += 8 + (size_t)chunkLength + (chunkLength & 1);
    }
    if (format != 1 || bits != 16 || channels < 1 || sourceRate <= 0 || !data)
        return 0;
    int frames = (int)(dataLength / (2 * (size_t)channels));
    float *left = calloc(frames > 0 ? frames : 1, sizeof(float));
    float *right = calloc(frames > 0 ? frames : 1, sizeof(float));
    for (int i = 0; i < frames; ++i) {
        const unsigned char *frame = data + (size_t)i * 2 * channels;
        left[i] = (int16_t)read_u16(frame) / 32768.0f;
        right[i] = channels > 1 ? (int16_t)read_u16(frame + 2) / 32768.0f : left[i];
    }
    if (rate > 0 && rate != sourceRate && frames > 0) {
        int converted = 0;
        float *newLeft = convert_rate(left, frames, sourceRate, rate, &converted);
        float *newRight = convert_rate(right, frames, sourceRate, rate, &converted);
        free(left);
        free(right);
        left = newLeft;
        right = newRight;
        frames = converted;
        sourceRate = rate;
    }
    out->channels = channels > 1 ? 2 : 1;
    out->rate = sourceRate;
    out->frames = frames;
    out->left = left;
    out->right = right;
    return 1;
}

int dsp_wav_read_file(const char *path, size_t offset, size_t size, int rate, DspPcm *out)
{
    memset(out, 0, sizeof *out);
    FILE *file = path ? fopen(path, "rb") : NULL;
    if (!file)
        return 0;
    if (size == 0) {
        fseek(file, 0, SEEK_END);
        long end = ftell(file);
        size = end > (long)offset ? (size_t)end - offset : 0;
    }
    unsigned char *bytes = malloc(size ? size : 1);
    fseek(file, (long)offset, SEEK_SET);
    size_t got = fread(bytes, 1, size, file);
    fclose(file);
    int ok = dsp_wav_decode(bytes, got, rate, out);
    free(bytes);
    return ok;
}

void dsp_pcm_free(DspPcm *pcm)
{
    free(pcm->left);
    free(pcm->right);
    memset(pcm, 0, sizeof *pcm);
}

/* ---- audio files ---- */

typedef struct {
    DspPcm pcm;
    int position;
    int playing;
} DspAudioFile;

DSP_EXPORT size_t AudioFileInit(DspFileRegion audioFile, int32_t sampleRate, int32_t bufferSize, int32_t loadIntoMemory)
{
    (void)bufferSize;
    (void)loadIntoMemory;
    DspAudioFile *file = calloc(1, sizeof *file);
    if (!dsp_wav_read_file(audioFile.filename, audioFile.offset, audioFile.size, sampleRate, &file->pcm)) {
        dsp_log(1, "AudioFile: can't decode %s (only 16-bit PCM WAV is read)",
                audioFile.filename ? audioFile.filename : "(no name)");
        free(file);
        return 0;
    }
    return (size_t)file;
}

DSP_EXPORT void AudioFileDestroy(size_t af)
{
    DspAudioFile *file = (DspAudioFile *)af;
    if (!file)
        return;
    dsp_pcm_free(&file->pcm);
    free(file);
}

DSP_EXPORT int32_t AudioFileLength(size_t af) { return ((DspAudioFile *)af)->pcm.frames; }

DSP_EXPORT int32_t AudioFileSampleRate(size_t af) { return ((DspAudioFile *)af)->pcm.rate; }

/* Copies the next frames into both buffers and advances; returns the number of frames read. */
DSP_EXPORT int32_t AudioFileRead(size_t af, float *left, size_t leftOffset, size_t leftCount, float *right,
                                 size_t rightOffset, size_t rightCount)
{
    DspAudioFile *file = (DspAudioFile *)af;
    dsp_lock();
    size_t count = leftCount < rightCount ? leftCount : rightCount;
    size_t remaining = file->position < file->pcm.frames ? (size_t)(file->pcm.frames - file->position) : 0;
    if (count > remaining)
        count = remaining;
    if (count > 0) {
        memcpy(left + leftOffset, file->pcm.left + file->position, count * sizeof(float));
        memcpy(right + rightOffset, file->pcm.right + file->position, count * sizeof(float));
        file->position += (int)count;
    }
    dsp_unlock();
    return (int32_t)count;
}

DSP_EXPORT void AudioFileSeek(size_t af, int32_t samples)
{
    DspAudioFile *file = (DspAudioFile *)af;
    dsp_lock();
    file->position = samples < 0 ? 0 : samples > file->pcm.frames ? file->pcm.frames : samples;
    dsp_unlock();
}

DSP_EXPORT int32_t AudioFilePosition(size_t af)
{
    DspAudioFile *file = (DspAudioFile *)af;
    dsp_lock();
    int position = file->position;
    dsp_unlock();
    return position;
}

DSP_EXPORT void AudioFilePlay(size_t af)
{
    DspAudioFile *file = (DspAudioFile *)af;
    dsp_lock();
    file->playing = 1;
    dsp_unlock();
}

/* Advances a file played by an engine producer (engine.c). */
void dsp_audio_file_advance(void *af, int frames)
{
    DspAudioFile *file = af;
    if (!file || !file->playing)
        return;
    file->position += frames;
    if (file->position > file->pcm.frames)
        file->position = file->pcm.frames;
}

/* ---- clips ---- */

typedef struct {
    size_t engine;
} DspClips;

typedef struct {
    double length;      /* seconds */
    int playing;
    int loop;
    float volume;
    double base;        /* position when last started or paused, seconds */
    int64_t startedAt;  /* DSP clock at the last start */
} DspClip;

DSP_EXPORT size_t AudioClipsInit(size_t engineHandle)
{
    DspClips *clips = calloc(1, sizeof *clips);
    clips->engine = engineHandle;
    return (size_t)clips;
}

DSP_EXPORT void AudioClipsDestroy(size_t handle) { free((void *)handle); }

static size_t clip_from_pcm(DspPcm *pcm)
{
    DspClip *clip = calloc(1, sizeof *clip);
    clip->length = pcm->rate > 0 ? (double)pcm->frames / pcm->rate : 0;
    clip->volume = 1;
    dsp_pcm_free(pcm);
    return (size_t)clip;
}

DSP_EXPORT size_t AudioClipsAdd(size_t handle, const char *path)
{
    (void)handle;
    DspPcm pcm;
    if (!dsp_wav_read_file(path, 0, 0, 0, &pcm)) {
        FILE *file = path ? fopen(path, "rb") : NULL;
        if (!file) {
            /* A sound file that is not there is missing art: it loads as a silent clip (pcm is empty). */
            dsp_log(1, "AudioClip: %s is not there: a silent clip", path ? path : "(no name)");
            return clip_from_pcm(&pcm);
        }
        fclose(file);
        dsp_log(1, "AudioClip: can't decode %s (only 16-bit PCM WAV is read)", path);
        return 0;
    }
    return clip_from_pcm(&pcm);
}

DSP_EXPORT size_t AudioClipsAddFromArray(size_t handle, const unsigned char *data, size_t length)
{
    (void)handle;
    DspPcm pcm;
    if (!data || !dsp_wav_decode(data, length, 0, &pcm)) {
        dsp_log(1, "AudioClip: can't decode %zu bytes (only 16-bit PCM WAV is read)", length);
        return 0;
    }
    return clip_from_pcm(&pcm);
}

DSP_EXPORT void AudioClipDestroy(size_t clipHandle) { free((void *)clipHandle); }

static double clip_position(DspClip *clip)
{
    double position = clip->base;
    if (clip->playing)
        position += (dsp_now() - clip->startedAt) / 1e9;
    if (clip->length <= 0)
        return 0;
    if (clip->loop)
        return fmod(position, clip->length);
    return position < clip->length ? position : clip->length;
}

DSP_EXPORT void AudioClipPlay(size_t handle, int32_t fromStart, float volume, int32_t loop)
{
    DspClip *clip = (DspClip *)handle;
    dsp_lock();
    double position = clip_position(clip);
    clip->base = fromStart || position >= clip->length ? 0 : position;
    clip->startedAt = dsp_now();
    clip->volume = volume;
    clip->loop = loop != 0;
    clip->playing = 1;
    dsp_unlock();
}

DSP_EXPORT void AudioClipPause(size_t handle)
{
    DspClip *clip = (DspClip *)handle;
    dsp_lock();
    clip->base = clip_position(clip);
    clip->playing = 0;
    dsp_unlock();
}

DSP_EXPORT void AudioClipStop(size_t handle)
{
    DspClip *clip = (DspClip *)handle;
    dsp_lock();
    clip->base = 0;
    clip->playing = 0;
    dsp_unlock();
}

DSP_EXPORT float AudioClipLength(size_t handle) { return (float)((DspClip *)handle)->length; }

DSP_EXPORT float AudioClipPosition(size_t handle)
{
    DspClip *clip = (DspClip *)handle;
    dsp_lock();
    float position = (float)clip_position(clip);
    dsp_unlock();
    return position;
}

DSP_EXPORT int32_t AudioClipIsPlaying(size_t handle)
{
    DspClip *clip = (DspClip *)handle;
    dsp_lock();
    int playing = clip->playing && (clip->loop || clip_position(clip) < clip->length);
    dsp_unlock();
    return playing;
}
