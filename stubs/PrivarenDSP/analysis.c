/* Stand-in for PrivarenDSP (the game's native audio library): the analysers. None of them detects
 * anything: onset envelopes are all zero (no onset; a stored envelope is read back as stored), chord estimation finds no chord, rough waveforms
 * and chroma read from files are empty, a stored spectrogram is read back as stored, the crosstalk canceller leaves the
 * microphone as it is, the latency estimator gives no estimate, the pitch tracker reports bin 0 and the
 * fingering estimator leaves every note's finger as it was given. Sizes, rates and settings are kept
 * and reported back as the wrappers read them. */
#include "PrivarenDSP.h"

#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* ---- onsets (MeterTracker.Onsets) ---- */

typedef struct {
    int sampleRate;
    int frameSize;
    int hop;
    int bands;
    int frames; /* envelope frames gathered by ProcessOneFrame */
} DspOnsets;

typedef struct {
    int32_t sampleRate;
    int32_t bands;
    int32_t frames;
} DspOnsetsInfo;

/* A result: its sizes, and the envelope values ([frame][band]) when it was read from a file. */
typedef struct {
    DspOnsetsInfo info;
    float *values;
} DspOnsetsResult;

DSP_EXPORT size_t OnsetsInit(int32_t sampleRate, int32_t baseFFT_Sz, int32_t frameSz, int32_t bands)
{
    (void)baseFFT_Sz;
    DspOnsets *onsets = calloc(1, sizeof *onsets);
    onsets->sampleRate = sampleRate;
    onsets->frameSize = frameSz > 1 ? frameSz : 2;
    onsets->hop = onsets->frameSize / 2;
    onsets->bands = bands;
    return (size_t)onsets;
}

DSP_EXPORT void OnsetsDestroy(size_t context) { free((void *)context); }

DSP_EXPORT int32_t OnsetsFrameHop(size_t context) { return ((DspOnsets *)context)->hop; }

/* Two envelope values per hop. */
DSP_EXPORT float OnsetsEnvelopeSamplingRate(size_t context)
{
    DspOnsets *onsets = (DspOnsets *)context;
    return 2.0f * onsets->sampleRate / onsets->hop;
}

/* The result's sample rate is the analysed audio's, which its readers build their meter tracker for. */
static size_t onsets_result(DspOnsets *onsets, int frames)
{
    DspOnsetsResult *result = calloc(1, sizeof *result);
    if (onsets) {
        result->info.sampleRate = onsets->sampleRate;
        result->info.bands = onsets->bands;
    }
    result->info.frames = frames;
    return (size_t)result;
}

DSP_EXPORT size_t OnsetsProcess(size_t context, const float *x, size_t xOffset, size_t xN)
{
    (void)x;
    (void)xOffset;
    DspOnsets *onsets = (DspOnsets *)context;
    int hops = xN >= (size_t)onsets->frameSize ? (int)((xN - onsets->frameSize) / onsets->hop) + 1 : 0;
    return onsets_result(onsets, 2 * hops);
}

DSP_EXPORT void OnsetsProcessOneFrame(size_t context, const float *x, size_t xOffset, size_t xN,
                                      float dbRmsEnvFloorForMinZcr, float dbRmsEnvFloorForMinSf)
{
    (void)x; (void)xOffset; (void)xN; (void)dbRmsEnvFloorForMinZcr; (void)dbRmsEnvFloorForMinSf;
    ((DspOnsets *)context)->frames += 2;
}

DSP_EXPORT size_t OnsetsProcessAcrossTime(size_t context)
{
    DspOnsets *onsets = (DspOnsets *)context;
    return onsets_result(onsets, onsets->frames);
}

/* A stored onset envelope is read as it was stored (no analysis): at the region's offset, int32 sample
 * rate, int32 bands, int32 frames, then frames x bands float32 values, frame after frame. A region that
 * can't be read, or holds less, gives an empty result. */
DSP_EXPORT size_t OnsetsResultFromFile(DspFileRegion regionHandle)
{
    DspOnsetsResult *result = (DspOnsetsResult *)onsets_result(NULL, 0);
    FILE *file = regionHandle.filename ? fopen(regionHandle.filename, "rb") : NULL;
    if (!file)
        return (size_t)result;
    DspOnsetsInfo info;
    if (fseek(file, (long)regionHandle.offset, SEEK_SET) == 0 && fread(&info, sizeof info, 1, file) == 1 &&
        info.bands > 0 && info.frames > 0) {
        size_t count = (size_t)info.bands * (size_t)info.frames;
        float *values = malloc(count * sizeof *values);
        if (values && fread(values, sizeof *values, count, file) == count) {
            result->info = info;
            result->values = values;
        } else {
            free(values);
        }
    }
    fclose(file);
    return (size_t)result;
}

DSP_EXPORT void OnsetsResultDestroy(size_t contextResult)
{
    DspOnsetsResult *result = (DspOnsetsResult *)contextResult;
    free(result->values);
    free(result);
}

DSP_EXPORT DspOnsetsInfo OnsetsGetResultInfo(size_t contextResult) { return ((DspOnsetsResult *)contextResult)->info; }

DSP_EXPORT float OnsetsResultValue(size_t contextResult, int32_t band, int32_t hop)
{
    DspOnsetsResult *result = (DspOnsetsResult *)contextResult;
    if (!result->values || band < 0 || hop < 0 || band >= result->info.bands || hop >= result->info.frames)
        return 0;
    return result->values[(size_t)hop * (size_t)result->info.bands + (size_t)band];
}

/* ---- chord estimation from chroma (CMJChordEstimator) ---- */

typedef struct {
    int frames;
} DspChordEstimator;

DSP_EXPORT size_t ChromaChordEstimatorInit(double sampleRate, int32_t frameSize, int32_t frameHop,
                                           double profileVsTransitionWeight, double restLikelihood,
                                           double restToChordLikelihood, double chordToRestLikelihood,
                                           double emphasizeChordChangesOnSalienceChanges)
{
    (void)sampleRate; (void)frameSize; (void)frameHop; (void)profileVsTransitionWeight; (void)restLikelihood;
    (void)restToChordLikelihood; (void)chordToRestLikelihood; (void)emphasizeChordChangesOnSalienceChanges;
    return (size_t)calloc(1, sizeof(DspChordEstimator));
}

DSP_EXPORT void ChromaChordEstimatorDestroy(size_t estimator) { free((void *)estimator); }

DSP_EXPORT void ChromaChordEstimatorProcessOneFrame(size_t estimator, const float *data, size_t offset, size_t count)
{
    (void)data; (void)offset; (void)count;
    ((DspChordEstimator *)estimator)->frames++;
}

/* The results: no chords. */
DSP_EXPORT size_t ChromaChordEstimatorEstimateChords(size_t estimator)
{
    (void)estimator;
    return (size_t)calloc(1, sizeof(int32_t));
}

DSP_EXPORT void ChromaChordEstimatorResultsDestroy(size_t results) { free((void *)results); }

DSP_EXPORT int32_t ChromaChordEstimatorGetResultChordsCount(size_t results) { return *(int32_t *)results; }

DSP_EXPORT void ChromaChordEstimatorGetChordEstimates(size_t results, void *estimates, size_t count)
{
    (void)results; (void)estimates; (void)count; /* there are none to copy */
}

/* ---- rough waveform and chroma read from a file (ChromaAnalyzer): empty ---- */

typedef struct {
    int32_t a, b, c, d;
} DspFourInts;

static size_t empty_file_analysis(DspFileRegion file)
{
    FILE *probe = file.filename ? fopen(file.filename, "rb") : NULL;
    if (!probe) {
        dsp_log(1, "Can't open %s", file.filename ? file.filename : "(no name)");
        return 0;
    }
    fclose(probe);
    return (size_t)calloc(1, sizeof(DspFourInts));
}

typedef struct {
    int32_t sampleRate, frameSize, numSamples;
} DspWaveformInfo;

DSP_EXPORT size_t RoughWaveformFromFile(DspFileRegion file) { return empty_file_analysis(file); }
DSP_EXPORT void RoughWaveformDestroy(size_t data) { free((void *)data); }
DSP_EXPORT DspWaveformInfo RoughWaveformGetInfo(size_t data)
{
    (void)data;
    DspWaveformInfo info = {DSP_SAMPLE_RATE, 0, 0};
    return info;
}

/* (count, startIndex) as declared; there are no samples, so nothing is copied. */
DSP_EXPORT int32_t RoughWaveformGetWaveformSamples(size_t data, float *samples, size_t count, size_t startIndex)
{
    (void)data; (void)samples; (void)startIndex;
    return count == 0;
}

typedef struct {
    int32_t sampleRate, frameSize, frameHop, numFrames;
} DspChromaInfo;

DSP_EXPORT size_t ChromaDataFromFile(DspFileRegion file) { return empty_file_analysis(file); }
DSP_EXPORT void ChromaDataDestroy(size_t data) { free((void *)data); }
DSP_EXPORT DspChromaInfo ChromaDataGetInfo(size_t data)
{
    (void)data;
    DspChromaInfo info = {DSP_SAMPLE_RATE, 0, 0, 0};
    return info;
}

DSP_EXPORT int32_t ChromaDataGetFrame(size_t data, int32_t frameIndex, float *chroma, size_t count, size_t startIndex)
{
    (void)data; (void)frameIndex; (void)chroma; (void)count; (void)startIndex;
    return 0; /* there are no frames */
}

/* ---- spectrum file (SpectrumFile): a stored spectrogram read back as stored (no analysis) ----
 * At the region's offset: int32 sample rate, int32 frame hop, int32 frames, int32 frames per chunk,
 * int32 bins per frame, then frames x bins float32 values, frame after frame. */

typedef struct {
    int32_t sampleRate, frameHop, numberOfFrames, framesPerChunk;
} DspSpectrumInfo;

typedef struct {
    DspSpectrumInfo info;
    int32_t bins;
    float *values;
} DspSpectrumFile;

typedef struct {
    int32_t frames, bins;
    float *values;
} DspSpectrumChunk;

DSP_EXPORT size_t SpectrumFileOpen(DspFileRegion region)
{
    FILE *file = region.filename ? fopen(region.filename, "rb") : NULL;
    if (!file)
        return 0;
    DspSpectrumFile *spectrum = calloc(1, sizeof *spectrum);
    int ok = fseek(file, (long)region.offset, SEEK_SET) == 0 && fread(&spectrum->info, sizeof spectrum->info, 1, file) == 1 &&
             fread(&spectrum->bins, sizeof spectrum->bins, 1, file) == 1 && spectrum->info.numberOfFrames > 0 &&
             spectrum->info.framesPerChunk > 0 && spectrum->bins > 0;
    if (ok) {
        size_t count = (size_t)spectrum->info.numberOfFrames * (size_t)spectrum->bins;
        spectrum->values = malloc(count * sizeof(float));
        ok = spectrum->values && fread(spectrum->values, sizeof(float), count, file) == count;
    }
    fclose(file);
    if (!ok) {
        free(spectrum->values);
        free(spectrum);
        return 0;
    }
    return (size_t)spectrum;
}

DSP_EXPORT DspSpectrumInfo SpectrumFileGetInfo(size_t spectrumFile) { return ((DspSpectrumFile *)spectrumFile)->info; }

/* A chunk holds framesPerChunk frames; frames past the end of the file read as zeros. */
DSP_EXPORT size_t SpectrumFileReadChunk(size_t spectrumFile, int32_t chunkIndex)
{
    DspSpectrumFile *spectrum = (DspSpectrumFile *)spectrumFile;
    DspSpectrumChunk *chunk = calloc(1, sizeof *chunk);
    chunk->frames = spectrum->info.framesPerChunk;
    chunk->bins = spectrum->bins;
    chunk->values = calloc((size_t)chunk->frames * (size_t)chunk->bins, sizeof(float));
    for (int32_t f = 0; f < chunk->frames; f++) {
        int64_t frame = (int64_t)chunkIndex * chunk->frames + f;
        if (frame >= 0 && frame < spectrum->info.numberOfFrames)
            memcpy(chunk->values + (size_t)f * chunk->bins, spectrum->values + (size_t)frame * chunk->bins,
                   (size_t)chunk->bins * sizeof(float));
    }
    return (size_t)chunk;
}

DSP_EXPORT void SpectrumFileDestroy(void *spectrumFile)
{
    DspSpectrumFile *spectrum = spectrumFile;
    if (spectrum)
        free(spectrum->values);
    free(spectrum);
}

/* Copies the frame's bins into buffer[sliceOffset ...]; slots past the stored bins are zero. */
DSP_EXPORT void SpectrumFileChunkReadFrame(void *chunk, int32_t frameIndex, double time, float *buffer,
                                           intptr_t sliceOffset, intptr_t sliceCount)
{
    (void)time;
    DspSpectrumChunk *c = chunk;
    if (!buffer || sliceCount <= 0)
        return;
    memset(buffer + sliceOffset, 0, (size_t)sliceCount * sizeof(float));
    if (!c || frameIndex < 0 || frameIndex >= c->frames)
        return;
    intptr_t count = sliceCount < c->bins ? sliceCount : c->bins;
    memcpy(buffer + sliceOffset, c->values + (size_t)frameIndex * c->bins, (size_t)count * sizeof(float));
}

DSP_EXPORT void SpectrumFileReaderChunkDestroy(void *spectrumFileReaderChunk)
{
    DspSpectrumChunk *c = spectrumFileReaderChunk;
    if (c)
        free(c->values);
    free(c);
}

/* ---- crosstalk canceller: nothing is cancelled ---- */

typedef struct {
    float outputFactor;
    int frameSize;
    int maxDelaySamples;
    float cancelFactor;
    float cancelFactorForRmsMicMinusCT;
} DspCrosstalk;

DSP_EXPORT size_t CrosstalkCancellerInit(float outputFactor, int32_t frameSize, int32_t maxDelaySamples)
{
    DspCrosstalk *canceller = calloc(1, sizeof *canceller);
    canceller->outputFactor = outputFactor;
    canceller->frameSize = frameSize;
    canceller->maxDelaySamples = maxDelaySamples;
    return (size_t)canceller;
}

DSP_EXPORT void CrosstalkCancellerDestroy(size_t instanceHandle) { free((void *)instanceHandle); }
DSP_EXPORT void CrosstalkSetCancelFactor(size_t instanceHandle, float cancelFactor) { ((DspCrosstalk *)instanceHandle)->cancelFactor = cancelFactor; }
DSP_EXPORT float CrosstalkGetCancelFactor(size_t instanceHandle) { return ((DspCrosstalk *)instanceHandle)->cancelFactor; }
DSP_EXPORT void CrosstalkSetCancelFactorForRmsMicMinusCT(size_t instanceHandle, float cancelFactor)
{
    ((DspCrosstalk *)instanceHandle)->cancelFactorForRmsMicMinusCT = cancelFactor;
}

/* Buffers come as (pointer, element count, offset), as declared. The microphone is left as it is, the
 * delays are zero and the correlation found is zero. */
DSP_EXPORT float CrosstalkCancellerProcess(size_t instanceHandle, float *micBuffer, size_t micElementCount,
                                           size_t micOffset, const float *ctBuffer, size_t ctElementCount,
                                           size_t ctOffset, float *outputDelayTimeInSamples,
                                           size_t outputDelayElementCount, size_t outputDelayOffset)
{
    (void)instanceHandle; (void)micBuffer; (void)micElementCount; (void)micOffset;
    (void)ctBuffer; (void)ctElementCount; (void)ctOffset;
    if (outputDelayTimeInSamples && outputDelayElementCount > 0)
        memset(outputDelayTimeInSamples + outputDelayOffset, 0, outputDelayElementCount * sizeof(float));
    return 0;
}

/* ---- latency estimator: no estimate ---- */

typedef struct {
    float rate;
    float halfLifeSeconds;
} DspLatencyEstimator;

DSP_EXPORT size_t LatencyEstimator_Init(float fsInt, float minSumGT, float maxSumGT, float thresholdReliability,
                                        float estimateHalfLifeSeconds, const float *configuration,
                                        size_t lengthConfiguration, size_t verbosity)
{
    (void)minSumGT; (void)maxSumGT; (void)thresholdReliability; (void)configuration; (void)lengthConfiguration;
    (void)verbosity;
    DspLatencyEstimator *estimator = calloc(1, sizeof *estimator);
    estimator->rate = fsInt;
    estimator->halfLifeSeconds = estimateHalfLifeSeconds;
    return (size_t)estimator;
}

DSP_EXPORT void LatencyEstimator_Destroy(size_t handle) { free((void *)handle); }

/* The per-update factor that halves a contribution in estimateHalfLifeSeconds at the given rate. */
DSP_EXPORT float LatencyEstimator_GetEstimateLeakFactor(size_t handle)
{
    DspLatencyEstimator *estimator = (DspLatencyEstimator *)handle;
    double updates = (double)estimator->halfLifeSeconds * estimator->rate;
    return updates > 0 ? (float)pow(0.5, 1.0 / updates) : 0.0f;
}

DSP_EXPORT void LatencyEstimator_ResetAudioBuffers(size_t handle) { (void)handle; }

DSP_EXPORT void LatencyEstimator_UpdateSpectrogramOfMic(size_t handle, const float *spectrum, size_t spectrumOffset,
                                                        size_t spectrumSize)
{
    (void)handle; (void)spectrum; (void)spectrumOffset; (void)spectrumSize;
}

DSP_EXPORT void LatencyEstimator_UpdateSpectrogramOfPlayback(size_t handle, const float *spectrum,
                                                             size_t spectrumOffset, size_t spectrumSize)
{
    (void)handle; (void)spectrum; (void)spectrumOffset; (void)spectrumSize;
}

/* No estimate: zero latency with zero relevance, rejected for low correlation (1). */
DSP_EXPORT void LatencyEstimator_UpdateRoundTripLatency(size_t handle, float *tau, float *relevance,
                                                        int32_t *rejectReason, float ticSeconds, float tocSeconds,
                                                        float speedRatio)
{
    (void)handle; (void)ticSeconds; (void)tocSeconds; (void)speedRatio;
    *tau = 0;
    *relevance = 0;
    *rejectReason = 1;
}

/* ---- pitch tracker: no pitch (filter grid index 0) ---- */

DSP_EXPORT size_t PitchTracker_Init(float driftSeconds, int32_t transformSize, int32_t datastreamSizeFrames, float drift,
                                    float recordingFrameCrossCorrelationFactor)
{
    (void)driftSeconds; (void)transformSize; (void)datastreamSizeFrames; (void)drift;
    (void)recordingFrameCrossCorrelationFactor;
    return (size_t)calloc(1, sizeof(int32_t));
}

DSP_EXPORT void PitchTracker_Destroy(size_t obj) { free((void *)obj); }

DSP_EXPORT void PitchTracker_GetBacktrackedPitchCurveInLatestFrames(size_t obj, int32_t *outFilterGridIndices,
                                                                    size_t outStartIndices, size_t outEndIndices)
{
    (void)obj;
    for (size_t i = outStartIndices; i < outEndIndices; ++i)
        outFilterGridIndices[i] = 0;
}

DSP_EXPORT void PitchTracker_SetFunnelPriorParameters(size_t obj, int32_t timeMainPeak, int32_t frequencyMainPeak, float width)
{
    (void)obj; (void)timeMainPeak; (void)frequencyMainPeak; (void)width;
}

DSP_EXPORT void PitchTracker_ProcessNewFrame(size_t obj, const float *analysisFrame, size_t analysisFrameStart,
                                             size_t analysisFrameEnd)
{
    (void)obj; (void)analysisFrame; (void)analysisFrameStart; (void)analysisFrameEnd;
}

/* ---- fingering estimator: every note keeps the finger it was added with ---- */

/* FingeringEstimator.note (sequential layout; the bools are one byte). */
typedef struct {
    int32_t noteId;
    int32_t pitch;
    int32_t stringNum;
    int32_t fretNum;
    int32_t fingering;
    int32_t hand;
    uint8_t legato;
    uint8_t slide;
    uint8_t rightHandTap;
    uint8_t bendValue;
    uint8_t prevNoteOnTheSameStringIsPlayedOpen;
    int32_t start;
    int32_t duration;
    float onsetInSec;
    float offsetInSec;
    float durOfBeatInSec;
    int32_t voice;
} DspNote;

typedef struct {
    int count;
    int capacity;
    DspNote *notes;
} DspFingering;

DSP_EXPORT size_t FingeringEstimatorInit(void) { return (size_t)calloc(1, sizeof(DspFingering)); }

DSP_EXPORT void FingeringEstimatorDestroy(size_t handle)
{
    DspFingering *estimator = (DspFingering *)handle;
    if (!estimator)
        return;
    free(estimator->notes);
    free(estimator);
}

DSP_EXPORT void FingeringEstimatorComputeFingering(size_t handle, int32_t instrument, int32_t is_complicated)
{
    (void)handle; (void)instrument; (void)is_complicated;
}

DSP_EXPORT void FingeringEstimatorClearBagOfNotes(size_t handle) { ((DspFingering *)handle)->count = 0; }

DSP_EXPORT void FingeringEstimatorAddNote(size_t handle, DspNote n)
{
    DspFingering *estimator = (DspFingering *)handle;
    if (estimator->count == estimator->capacity) {
        estimator->capacity = estimator->capacity ? estimator->capacity * 2 : 16;
        estimator->notes = realloc(estimator->notes, estimator->capacity * sizeof(DspNote));
    }
    estimator->notes[estimator->count++] = n;
}

/* The finger of the note with that id, -1 (none) for an unknown id. */
DSP_EXPORT int32_t FingeringEstimatorGetEstimate(size_t handle, int32_t index)
{
    DspFingering *estimator = (DspFingering *)handle;
    for (int i = 0; i < estimator->count; ++i)
        if (estimator->notes[i].noteId == index)
            return estimator->notes[i].fingering;
    return -1;
}
