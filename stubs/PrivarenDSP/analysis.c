/* Stand-in for PrivarenDSP (the game's native audio library): the analysers, computed from the samples
 * they are given; each answers "nothing" only when its input holds nothing (silence, no frames).
 * - Onsets: per frame, the spectral flux (the rise of log band magnitudes of the Hann-windowed FFT) in
 *   bands spaced evenly in log frequency from 40 Hz; OnsetsInit's second argument is the band count the
 *   meter tracker reads, its fourth the envelope values per hop (between two frames' values the mean);
 *   the envelope's peaks are the onsets. A stored envelope is read back as stored.
 * - Chord estimation (CMJChordEstimator): a 12-bin chroma per frame from the FFT's peaks, matched against the
 *   major and minor triad templates (cosine); frames under a level are "no chord"; the chord sequence is
 *   the best path (Viterbi) where a change costs the chord-to-rest and rest-to-chord likelihoods and
 *   matching counts profileVsTransitionWeight; runs of one chord are the estimates, rests are left out.
 * - Rough waveform and chroma data from a file: a 16-bit PCM WAV is read; the waveform is the peak of
 *   each 256 samples, the chroma that of frames of about 0.1 s (a power of two) at half-frame hops.
 *   Another file gives empty data. A stored spectrogram is read back as stored.
 * - Crosstalk canceller: the microphone less the playback scaled by the cancel factor, the playback
 *   taken at the delay (up to maxDelaySamples) where it correlates best with the microphone.
 * - Latency estimator: cross-correlation of the level envelopes (500 a second) of the playback and the
 *   microphone over the last second, at delays between minSumGT and maxSumGT: the best is the round
 *   trip, its correlation the relevance.
 * - Pitch tracker: over the salience frames it is given (bins of its filter grid), the best path
 *   (Viterbi) of salience, weighted by the funnel prior, less a cost for each semitone the pitch jumps
 *   between frames; the latest frames' bins are backtracked from the best end. A frame with no salience
 *   reads bin 0.
 * - Fingering estimator: each note gets a finger from its place among its hand's notes in the bag:
 *   fretted notes one finger a fret from the lowest fret of their chord (or of the bag for single
 *   notes), open and muted strings none; piano notes by pitch rank within their chord (or within the
 *   hand's range in the bag for single notes), the thumb at the low end for the right hand and at the
 *   high end for the left. */
#include "PrivarenDSP.h"

#include <float.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* ---- shared: spectra and chroma ---- */

/* The power spectrum (bins 0 .. n/2) of n Hann-windowed samples, scaled by 1/n; returns the RMS. */
static float power_spectrum(const float *x, int n, double *power)
{
    double *re = malloc(n * sizeof(double)), *im = calloc(n, sizeof(double)), sum = 0;
    for (int i = 0; i < n; ++i) {
        sum += (double)x[i] * x[i];
        re[i] = x[i] * (0.5 - 0.5 * cos(2 * M_PI * i / n));
    }
    dsp_fft(re, im, n, -1);
    for (int k = 0; k <= n / 2; ++k)
        power[k] = (re[k] * re[k] + im[k] * im[k]) / ((double)n * n);
    free(re);
    free(im);
    return n > 0 ? (float)sqrt(sum / n) : 0;
}

/* The chroma (C first) of n samples: the spectrum's peaks from 55 Hz to 5 kHz, each at its frequency refined from
 * its two neighbours' levels (a parabola through the three log powers), its magnitude to the pitch class nearest
 * that frequency; normalised to a peak of one (zeros for silence). A peak counts where the parabola curves as a
 * tone's lobe under the Hann window does (by more than one); the wide lobe of a sound that starts late in the frame
 * does not. A frame whose sound lies at its edge (the window keeps under a tenth of its mean square, where a steady
 * sound keeps 3/8), as a loud chord starting in its last part, has zeros. Returns the frame's RMS. */
static float frame_chroma(const float *x, int n, double rate, float chroma[12])
{
    double *power = malloc((n / 2 + 1) * sizeof(double)), sums[12] = {0}, peak = 0, windowed = 0;
    float rms = power_spectrum(x, n, power);
    for (int k = 0; k <= n / 2; ++k)
        windowed += (k == 0 || k == n / 2 ? 1 : 2) * power[k];
    for (int k = 2; windowed >= 0.1 * rms * rms && k < n / 2; ++k) {
        if (power[k] <= power[k - 1] || power[k] < power[k + 1])
            continue;
        double left = log(power[k - 1] + DBL_MIN), middle = log(power[k] + DBL_MIN), right = log(power[k + 1] + DBL_MIN);
        double curve = left - 2 * middle + right, frequency = (k + 0.5 * (left - right) / curve) * rate / n;
        if (curve < -1 && frequency >= 55 && frequency <= 5000)
            sums[(int)lround(12 * log2(frequency / 440) + 69) % 12] += sqrt(power[k]);
    }
    free(power);
    for (int c = 0; c < 12; ++c)
        peak = sums[c] > peak ? sums[c] : peak;
    for (int c = 0; c < 12; ++c)
        chroma[c] = peak > 0 ? (float)(sums[c] / peak) : 0;
    return rms;
}

/* ---- onsets (MeterTracker.Onsets) ---- */

typedef struct {
    int32_t sampleRate;
    int32_t bands;
    int32_t frames;
} DspOnsetsInfo;

typedef struct {
    int sampleRate;
    int frameSize;
    int hop;
    int bands;
    int valuesPerHop;
    int *bandEdges;   /* bands + 1 FFT bins */
    float *previous;  /* the last frame's log band magnitudes */
    int frames;       /* frames processed */
    int capacity;
    float *flux;      /* frames x bands */
} DspOnsets;

/* A result: its sizes and values ([frame][band]). */
typedef struct {
    DspOnsetsInfo info;
    float *values;
} DspOnsetsResult;

DSP_EXPORT size_t OnsetsInit(int32_t sampleRate, int32_t baseFFT_Sz, int32_t frameSz, int32_t bands)
{
    DspOnsets *onsets = calloc(1, sizeof *onsets);
    onsets->sampleRate = sampleRate;
    onsets->frameSize = frameSz > 1 ? frameSz : 2;
    onsets->hop = onsets->frameSize / 2;
    onsets->bands = baseFFT_Sz > 0 ? baseFFT_Sz : 1;
    onsets->valuesPerHop = bands > 0 ? bands : 1;
    onsets->bandEdges = malloc((onsets->bands + 1) * sizeof(int));
    onsets->previous = calloc(onsets->bands, sizeof(float));
    double nyquist = sampleRate / 2.0, lowest = 40;
    for (int b = 0; b <= onsets->bands; ++b) {
        double frequency = lowest * pow(nyquist / lowest, (double)b / onsets->bands);
        int bin = (int)(frequency * onsets->frameSize / (sampleRate > 0 ? sampleRate : 1));
        int least = b > 0 ? onsets->bandEdges[b - 1] + 1 : 1;
        onsets->bandEdges[b] = bin < least ? least : bin;
    }
    return (size_t)onsets;
}

DSP_EXPORT void OnsetsDestroy(size_t context)
{
    DspOnsets *onsets = (DspOnsets *)context;
    free(onsets->bandEdges);
    free(onsets->previous);
    free(onsets->flux);
    free(onsets);
}

DSP_EXPORT int32_t OnsetsFrameHop(size_t context) { return ((DspOnsets *)context)->hop; }

DSP_EXPORT float OnsetsEnvelopeSamplingRate(size_t context)
{
    DspOnsets *onsets = (DspOnsets *)context;
    return (float)onsets->valuesPerHop * onsets->sampleRate / onsets->hop;
}

/* The floors are kept unused: silence has no flux. */
DSP_EXPORT void OnsetsProcessOneFrame(size_t context, const float *x, size_t xOffset, size_t xN,
                                      float dbRmsEnvFloorForMinZcr, float dbRmsEnvFloorForMinSf)
{
    (void)xN; (void)dbRmsEnvFloorForMinZcr; (void)dbRmsEnvFloorForMinSf;
    DspOnsets *onsets = (DspOnsets *)context;
    int n = onsets->frameSize;
    double *power = malloc((n / 2 + 1) * sizeof(double));
    power_spectrum(x + xOffset, n, power);
    if (onsets->frames == onsets->capacity) {
        onsets->capacity = onsets->capacity ? onsets->capacity * 2 : 256;
        onsets->flux = realloc(onsets->flux, (size_t)onsets->capacity * onsets->bands * sizeof(float));
    }
    float *flux = onsets->flux + (size_t)onsets->frames * onsets->bands;
    for (int b = 0; b < onsets->bands; ++b) {
        double magnitude = 0;
        for (int k = onsets->bandEdges[b]; k < onsets->bandEdges[b + 1] && k <= n / 2; ++k)
            magnitude += sqrt(power[k]);
        float level = (float)log1p(1000 * magnitude);
        flux[b] = onsets->frames > 0 && level > onsets->previous[b] ? level - onsets->previous[b] : 0;
        onsets->previous[b] = level;
    }
    free(power);
    onsets->frames++;
}

/* The envelope of the frames processed so far: valuesPerHop values a frame, between one frame's flux
 * and the next's. */
static size_t onsets_result(DspOnsets *onsets)
{
    DspOnsetsResult *result = calloc(1, sizeof *result);
    int per = onsets->valuesPerHop, bands = onsets->bands;
    result->info.sampleRate = onsets->sampleRate;
    result->info.bands = bands;
    result->info.frames = per * onsets->frames;
    result->values = calloc((size_t)result->info.frames * bands + 1, sizeof(float));
    for (int f = 0; f < onsets->frames; ++f)
        for (int step = 0; step < per; ++step)
            for (int b = 0; b < bands; ++b) {
                float now = onsets->flux[(size_t)f * bands + b];
                float next = f + 1 < onsets->frames ? onsets->flux[(size_t)(f + 1) * bands + b] : 0;
                result->values[((size_t)f * per + step) * bands + b] = now + (next - now) * step / per;
            }
    return (size_t)result;
}

DSP_EXPORT size_t OnsetsProcessAcrossTime(size_t context) { return onsets_result((DspOnsets *)context); }

/* The whole signal, from the start: frames at each hop. */
DSP_EXPORT size_t OnsetsProcess(size_t context, const float *x, size_t xOffset, size_t xN)
{
    DspOnsets *onsets = (DspOnsets *)context;
    onsets->frames = 0;
    for (size_t at = 0; at + onsets->frameSize <= xN; at += onsets->hop)
        OnsetsProcessOneFrame(context, x, xOffset + at, onsets->frameSize, 0, 0);
    return onsets_result(onsets);
}

/* A stored onset envelope is read as it was stored (no analysis): at the region's offset, int32 sample
 * rate, int32 bands, int32 frames, then frames x bands float32 values, frame after frame. A region that
 * can't be read, or holds less, gives an empty result. */
DSP_EXPORT size_t OnsetsResultFromFile(DspFileRegion regionHandle)
{
    DspOnsetsResult *result = calloc(1, sizeof *result);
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

#define CHORDS 24              /* C major .. B major, then C minor .. B minor */
#define REST CHORDS            /* the "no chord" state */
#define CHORD_LEVEL 0.003f     /* frames under this RMS are no chord */

typedef struct {
    double sampleRate;
    int frameSize;
    int frameHop;
    double weight;             /* profileVsTransitionWeight */
    double change;             /* log-likelihood of a change of chord (through rest) */
    double toRest, fromRest;
    int frames, capacity;
    float *match;              /* frames x (CHORDS + 1): how well each state fits the frame, 0 .. 1 */
} DspChordEstimator;

/* ChordEstimate as the wrapper reads it: tonic 0 = C, type 0 major / 1 minor, start, end in seconds. */
typedef struct {
    int32_t tonic, type;
    float start, end;
} DspChordEstimate;

typedef struct {
    int32_t count;
    DspChordEstimate *estimates;
} DspChordResults;

DSP_EXPORT size_t ChromaChordEstimatorInit(double sampleRate, int32_t frameSize, int32_t frameHop,
                                           double profileVsTransitionWeight, double restLikelihood,
                                           double restToChordLikelihood, double chordToRestLikelihood,
                                           double emphasizeChordChangesOnSalienceChanges)
{
    (void)restLikelihood; (void)emphasizeChordChangesOnSalienceChanges;
    DspChordEstimator *estimator = calloc(1, sizeof *estimator);
    estimator->sampleRate = sampleRate;
    estimator->frameSize = frameSize;
    estimator->frameHop = frameHop > 0 ? frameHop : 1;
    estimator->weight = profileVsTransitionWeight;
    estimator->toRest = chordToRestLikelihood;
    estimator->fromRest = restToChordLikelihood;
    estimator->change = chordToRestLikelihood + restToChordLikelihood;
    return (size_t)estimator;
}

DSP_EXPORT void ChromaChordEstimatorDestroy(size_t estimator)
{
    free(((DspChordEstimator *)estimator)->match);
    free((void *)estimator);
}

DSP_EXPORT void ChromaChordEstimatorProcessOneFrame(size_t handle, const float *data, size_t offset, size_t count)
{
    DspChordEstimator *estimator = (DspChordEstimator *)handle;
    float chroma[12];
    float level = frame_chroma(data + offset, (int)count, estimator->sampleRate, chroma);
    if (estimator->frames == estimator->capacity) {
        estimator->capacity = estimator->capacity ? estimator->capacity * 2 : 256;
        estimator->match = realloc(estimator->match, (size_t)estimator->capacity * (CHORDS + 1) * sizeof(float));
    }
    float *match = estimator->match + (size_t)estimator->frames++ * (CHORDS + 1);
    double norm = 0;
    for (int c = 0; c < 12; ++c)
        norm += chroma[c] * chroma[c];
    int quiet = level < CHORD_LEVEL || norm <= 0;
    for (int chord = 0; chord < CHORDS; ++chord) {
        int root = chord % 12, third = chord < 12 ? 4 : 3;
        float sum = chroma[root] + chroma[(root + third) % 12] + chroma[(root + 7) % 12];
        match[chord] = quiet ? 0 : (float)(sum / sqrt(3 * norm));
    }
    match[REST] = quiet ? 1 : 0;
}

/* The best state path over all frames so far; runs of one chord become the estimates. */
DSP_EXPORT size_t ChromaChordEstimatorEstimateChords(size_t handle)
{
    DspChordEstimator *estimator = (DspChordEstimator *)handle;
    DspChordResults *results = calloc(1, sizeof *results);
    int frames = estimator->frames, states = CHORDS + 1;
    if (frames == 0)
        return (size_t)results;
    double score[CHORDS + 1], next[CHORDS + 1];
    unsigned char *back = malloc((size_t)frames * states);
    for (int s = 0; s < states; ++s)
        score[s] = estimator->weight * estimator->match[s];
    for (int f = 1; f < frames; ++f) {
        for (int s = 0; s < states; ++s) {
            int best = s;
            double bestScore = score[s];
            for (int from = 0; from < states; ++from) {
                if (from == s)
                    continue;
                double cost = from == REST ? estimator->fromRest : s == REST ? estimator->toRest : estimator->change;
                if (score[from] + cost > bestScore) {
                    bestScore = score[from] + cost;
                    best = from;
                }
            }
            back[(size_t)f * states + s] = (unsigned char)best;
            next[s] = bestScore + estimator->weight * estimator->match[(size_t)f * states + s];
        }
        memcpy(score, next, sizeof score);
    }
    int *path = malloc(frames * sizeof(int));
    path[frames - 1] = 0;
    for (int s = 1; s < states; ++s)
        if (score[s] > score[path[frames - 1]])
            path[frames - 1] = s;
    for (int f = frames - 1; f > 0; --f)
        path[f - 1] = back[(size_t)f * states + path[f]];
    results->estimates = calloc(frames, sizeof *results->estimates);
    double hopSeconds = estimator->frameHop / estimator->sampleRate;
    for (int f = 0; f < frames;) {
        int end = f;
        while (end + 1 < frames && path[end + 1] == path[f])
            end++;
        if (path[f] != REST) {
            DspChordEstimate *estimate = &results->estimates[results->count++];
            estimate->tonic = path[f] % 12;
            estimate->type = path[f] < 12 ? 0 : 1;
            estimate->start = (float)(f * hopSeconds);
            estimate->end = (float)((end + 1) * hopSeconds);
        }
        f = end + 1;
    }
    free(path);
    free(back);
    return (size_t)results;
}

DSP_EXPORT void ChromaChordEstimatorResultsDestroy(size_t handle)
{
    DspChordResults *results = (DspChordResults *)handle;
    free(results->estimates);
    free(results);
}

DSP_EXPORT int32_t ChromaChordEstimatorGetResultChordsCount(size_t results) { return ((DspChordResults *)results)->count; }

DSP_EXPORT void ChromaChordEstimatorGetChordEstimates(size_t handle, DspChordEstimate *estimates, size_t count)
{
    DspChordResults *results = (DspChordResults *)handle;
    size_t n = count < (size_t)results->count ? count : (size_t)results->count;
    if (n > 0)
        memcpy(estimates, results->estimates, n * sizeof *estimates);
}

/* ---- rough waveform and chroma read from a 16-bit PCM WAV file (ChromaAnalyzer) ---- */

typedef struct {
    int32_t sampleRate, frameSize, numSamples;
} DspWaveformInfo;

typedef struct {
    DspWaveformInfo info;
    float *samples;
} DspWaveform;

typedef struct {
    int32_t sampleRate, frameSize, frameHop, numFrames;
} DspChromaInfo;

typedef struct {
    DspChromaInfo info;
    float *values; /* numFrames x 12 */
} DspChromaData;

/* The file's samples, the channels mixed; 0 when the file can't be opened, an empty signal when it
 * isn't a 16-bit PCM WAV. */
static int read_mono(DspFileRegion file, DspPcm *pcm)
{
    FILE *probe = file.filename ? fopen(file.filename, "rb") : NULL;
    if (!probe) {
        dsp_log(1, "Can't open %s", file.filename ? file.filename : "(no name)");
        return 0;
    }
    fclose(probe);
    if (!dsp_wav_read_file(file.filename, file.offset, file.size, 0, pcm)) {
        dsp_log(1, "%s is not a 16-bit PCM WAV: no waveform or chroma", file.filename);
        return 1;
    }
    for (int i = 0; i < pcm->frames; ++i)
        pcm->left[i] = 0.5f * (pcm->left[i] + pcm->right[i]);
    return 1;
}

DSP_EXPORT size_t RoughWaveformFromFile(DspFileRegion file)
{
    DspPcm pcm;
    if (!read_mono(file, &pcm))
        return 0;
    DspWaveform *waveform = calloc(1, sizeof *waveform);
    waveform->info.sampleRate = pcm.rate;
    waveform->info.frameSize = 256;
    waveform->info.numSamples = (pcm.frames + 255) / 256;
    waveform->samples = calloc(waveform->info.numSamples + 1, sizeof(float));
    for (int i = 0; i < pcm.frames; ++i)
        if (fabsf(pcm.left[i]) > waveform->samples[i / 256])
            waveform->samples[i / 256] = fabsf(pcm.left[i]);
    dsp_pcm_free(&pcm);
    return (size_t)waveform;
}

DSP_EXPORT void RoughWaveformDestroy(size_t data)
{
    free(((DspWaveform *)data)->samples);
    free((void *)data);
}

DSP_EXPORT DspWaveformInfo RoughWaveformGetInfo(size_t data) { return ((DspWaveform *)data)->info; }

/* (count, startIndex) as declared: copies count peaks from startIndex; false when they aren't all there. */
DSP_EXPORT int32_t RoughWaveformGetWaveformSamples(size_t data, float *samples, size_t count, size_t startIndex)
{
    DspWaveform *waveform = (DspWaveform *)data;
    if (startIndex + count > (size_t)waveform->info.numSamples)
        return 0;
    if (count > 0)
        memcpy(samples, waveform->samples + startIndex, count * sizeof(float));
    return 1;
}

DSP_EXPORT size_t ChromaDataFromFile(DspFileRegion file)
{
    DspPcm pcm;
    if (!read_mono(file, &pcm))
        return 0;
    DspChromaData *chroma = calloc(1, sizeof *chroma);
    if (pcm.rate > 0) {
        int target = pcm.rate / 10, size = 1; /* the power of two nearest 0.1 s, as ChromaData.CreateParameters */
        while (abs(2 * size - target) < abs(size - target))
            size *= 2;
        chroma->info.sampleRate = pcm.rate;
        chroma->info.frameSize = size;
        chroma->info.frameHop = size / 2;
        chroma->info.numFrames = pcm.frames >= size ? (pcm.frames - size) / (size / 2) + 1 : 0;
        chroma->values = calloc((size_t)chroma->info.numFrames * 12 + 1, sizeof(float));
        for (int f = 0; f < chroma->info.numFrames; ++f)
            frame_chroma(pcm.left + (size_t)f * (size / 2), size, pcm.rate, chroma->values + (size_t)f * 12);
    }
    dsp_pcm_free(&pcm);
    return (size_t)chroma;
}

DSP_EXPORT void ChromaDataDestroy(size_t data)
{
    free(((DspChromaData *)data)->values);
    free((void *)data);
}

DSP_EXPORT DspChromaInfo ChromaDataGetInfo(size_t data) { return ((DspChromaData *)data)->info; }

/* Copies count (up to 12) values of the frame from startIndex of its chroma; false for a frame that isn't there. */
DSP_EXPORT int32_t ChromaDataGetFrame(size_t data, int32_t frameIndex, float *chroma, size_t count, size_t startIndex)
{
    DspChromaData *chromaData = (DspChromaData *)data;
    if (frameIndex < 0 || frameIndex >= chromaData->info.numFrames || startIndex + count > 12)
        return 0;
    if (count > 0)
        memcpy(chroma, chromaData->values + (size_t)frameIndex * 12 + startIndex, count * sizeof(float));
    return 1;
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

/* ---- crosstalk canceller: the microphone less the playback scaled by the cancel factor ---- */

typedef struct {
    float outputFactor;
    int frameSize;
    int maxDelaySamples;
    float cancelFactor;
    float cancelFactorForRmsMicMinusCT;
    int historyLength;
    float *history; /* the latest playback samples, oldest first */
} DspCrosstalk;

DSP_EXPORT size_t CrosstalkCancellerInit(float outputFactor, int32_t frameSize, int32_t maxDelaySamples)
{
    DspCrosstalk *canceller = calloc(1, sizeof *canceller);
    canceller->outputFactor = outputFactor;
    canceller->frameSize = frameSize;
    canceller->maxDelaySamples = maxDelaySamples > 0 ? maxDelaySamples : 0;
    canceller->historyLength = canceller->maxDelaySamples + (frameSize > 0 ? frameSize : 1);
    canceller->history = calloc(canceller->historyLength, sizeof(float));
    return (size_t)canceller;
}

DSP_EXPORT void CrosstalkCancellerDestroy(size_t instanceHandle)
{
    free(((DspCrosstalk *)instanceHandle)->history);
    free((void *)instanceHandle);
}

DSP_EXPORT void CrosstalkSetCancelFactor(size_t instanceHandle, float cancelFactor) { ((DspCrosstalk *)instanceHandle)->cancelFactor = cancelFactor; }
DSP_EXPORT float CrosstalkGetCancelFactor(size_t instanceHandle) { return ((DspCrosstalk *)instanceHandle)->cancelFactor; }
DSP_EXPORT void CrosstalkSetCancelFactorForRmsMicMinusCT(size_t instanceHandle, float cancelFactor)
{
    ((DspCrosstalk *)instanceHandle)->cancelFactorForRmsMicMinusCT = cancelFactor;
}

/* Buffers come as (pointer, element count, offset), as declared. The playback joins the history; the
 * microphone becomes outputFactor x (microphone - cancelFactor x playback d samples earlier), d the delay
 * of best correlation, written to each delay slot; returns that correlation (0 when either is silent). */
DSP_EXPORT float CrosstalkCancellerProcess(size_t instanceHandle, float *micBuffer, size_t micElementCount,
                                           size_t micOffset, const float *ctBuffer, size_t ctElementCount,
                                           size_t ctOffset, float *outputDelayTimeInSamples,
                                           size_t outputDelayElementCount, size_t outputDelayOffset)
{
    DspCrosstalk *c = (DspCrosstalk *)instanceHandle;
    int length = c->historyLength, n = (int)micElementCount, added = (int)ctElementCount;
    if (added >= length) {
        memcpy(c->history, ctBuffer + ctOffset + (added - length), length * sizeof(float));
    } else if (added > 0) {
        memmove(c->history, c->history + added, (length - added) * sizeof(float));
        memcpy(c->history + length - added, ctBuffer + ctOffset, added * sizeof(float));
    }
    float *mic = micBuffer + micOffset;
    if (n > length)
        n = length;
    double micEnergy = 0, bestCorrelation = 0;
    int bestDelay = 0;
    for (int i = 0; i < n; ++i)
        micEnergy += (double)mic[i] * mic[i];
    for (int d = 0; d <= c->maxDelaySamples && n + d <= length; ++d) {
        const float *play = c->history + length - n - d;
        double product = 0, energy = 0;
        for (int i = 0; i < n; ++i) {
            product += (double)mic[i] * play[i];
            energy += (double)play[i] * play[i];
        }
        double correlation = micEnergy > 0 && energy > 0 ? product / sqrt(micEnergy * energy) : 0;
        if (correlation > bestCorrelation) {
            bestCorrelation = correlation;
            bestDelay = d;
        }
    }
    const float *play = c->history + length - n - bestDelay;
    for (int i = 0; i < n; ++i)
        mic[i] = c->outputFactor * (mic[i] - c->cancelFactor * play[i]);
    for (size_t i = 0; outputDelayTimeInSamples && i < outputDelayElementCount; ++i)
        outputDelayTimeInSamples[outputDelayOffset + i] = (float)bestDelay;
    return (float)bestCorrelation;
}

/* ---- latency estimator: cross-correlation of the playback's and the microphone's level envelopes ---- */

#define LATENCY_RATE 500        /* envelope values a second */
#define LATENCY_LENGTH 2048     /* envelope values kept of each */
#define LATENCY_WINDOW 500      /* microphone values correlated: the last second */

enum { REJECT_NONE, REJECT_LOW_CORRELATION, REJECT_TOO_LARGE_CHANGE, REJECT_TIME_TO_BECOME_RELIABLE,
       REJECT_TOO_SMALL, REJECT_TOO_LARGE };

typedef struct {
    float rate;
    float minSeconds, maxSeconds;
    float threshold;
    float halfLifeSeconds;
    int per;                           /* samples an envelope value */
    double envelopeRate;               /* envelope values a second: rate / per, about LATENCY_RATE */
    float envelope[2][LATENCY_LENGTH]; /* 0 microphone, 1 playback: rings of mean absolute values */
    long written[2];
    double sum[2];
    int count[2];
} DspLatencyEstimator;

DSP_EXPORT size_t LatencyEstimator_Init(float fsInt, float minSumGT, float maxSumGT, float thresholdReliability,
                                        float estimateHalfLifeSeconds, const float *configuration,
                                        size_t lengthConfiguration, size_t verbosity)
{
    (void)configuration; (void)lengthConfiguration; (void)verbosity;
    DspLatencyEstimator *estimator = calloc(1, sizeof *estimator);
    estimator->rate = fsInt;
    estimator->minSeconds = minSumGT;
    estimator->maxSeconds = maxSumGT;
    estimator->threshold = thresholdReliability;
    estimator->halfLifeSeconds = estimateHalfLifeSeconds;
    estimator->per = fsInt / LATENCY_RATE >= 1 ? (int)lround(fsInt / LATENCY_RATE) : 1;
    estimator->envelopeRate = fsInt > 0 ? (double)fsInt / estimator->per : LATENCY_RATE;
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

DSP_EXPORT void LatencyEstimator_ResetAudioBuffers(size_t handle)
{
    DspLatencyEstimator *estimator = (DspLatencyEstimator *)handle;
    memset(estimator->envelope, 0, sizeof estimator->envelope);
    memset(estimator->written, 0, sizeof estimator->written);
    memset(estimator->sum, 0, sizeof estimator->sum);
    memset(estimator->count, 0, sizeof estimator->count);
}

/* Samples at the estimator's rate join the signal's envelope. */
static void latency_add(DspLatencyEstimator *estimator, int which, const float *x, size_t n)
{
    int per = estimator->per;
    for (size_t i = 0; i < n; ++i) {
        estimator->sum[which] += fabsf(x[i]);
        if (++estimator->count[which] == per) {
            estimator->envelope[which][estimator->written[which]++ % LATENCY_LENGTH] = (float)(estimator->sum[which] / per);
            estimator->sum[which] = 0;
            estimator->count[which] = 0;
        }
    }
}

DSP_EXPORT void LatencyEstimator_UpdateSpectrogramOfMic(size_t handle, const float *spectrum, size_t spectrumOffset,
                                                        size_t spectrumSize)
{
    latency_add((DspLatencyEstimator *)handle, 0, spectrum + spectrumOffset, spectrumSize);
}

DSP_EXPORT void LatencyEstimator_UpdateSpectrogramOfPlayback(size_t handle, const float *spectrum,
                                                             size_t spectrumOffset, size_t spectrumSize)
{
    latency_add((DspLatencyEstimator *)handle, 1, spectrum + spectrumOffset, spectrumSize);
}

/* The correlation of the microphone's last second with the playback lag values earlier; the newest
 * microphone value is at ticSeconds, the newest playback value at tocSeconds. -2 where the playback
 * doesn't reach. */
static double latency_correlation(DspLatencyEstimator *e, long offset, long lag)
{
    long mic = e->written[0] - 1, play = e->written[1] - 1 - offset - lag;
    if (play - LATENCY_WINDOW + 1 < 0 || play - LATENCY_WINDOW + 1 < e->written[1] - LATENCY_LENGTH || play > e->written[1] - 1)
        return -2;
    double sx = 0, sy = 0, sxx = 0, syy = 0, sxy = 0;
    for (int i = 0; i < LATENCY_WINDOW; ++i) {
        double x = e->envelope[0][(mic - i) % LATENCY_LENGTH], y = e->envelope[1][(play - i) % LATENCY_LENGTH];
        sx += x; sy += y; sxx += x * x; syy += y * y; sxy += x * y;
    }
    double vx = sxx - sx * sx / LATENCY_WINDOW, vy = syy - sy * sy / LATENCY_WINDOW;
    return vx > 1e-12 && vy > 1e-12 ? (sxy - sx * sy / LATENCY_WINDOW) / sqrt(vx * vy) : 0;
}

/* tau is the delay in seconds at which the microphone's envelope best matches the playback's, among
 * minSumGT .. maxSumGT; relevance its correlation. Rejected: under a second of microphone (time to
 * become reliable), a correlation under the threshold (low correlation, relevance the correlation), or
 * the best at an end of the range (too small or too large a value, relevance 0). speedRatio is kept
 * unused: the envelopes are in the signals' own time. */
DSP_EXPORT void LatencyEstimator_UpdateRoundTripLatency(size_t handle, float *tau, float *relevance,
                                                        int32_t *rejectReason, float ticSeconds, float tocSeconds,
                                                        float speedRatio)
{
    (void)speedRatio;
    DspLatencyEstimator *e = (DspLatencyEstimator *)handle;
    *tau = 0;
    *relevance = 0;
    if (e->written[0] < LATENCY_WINDOW) {
        *rejectReason = REJECT_TIME_TO_BECOME_RELIABLE;
        return;
    }
    long offset = lround((tocSeconds - ticSeconds) * e->envelopeRate);
    long low = (long)ceil(e->minSeconds * e->envelopeRate), high = (long)floor(e->maxSeconds * e->envelopeRate);
    long best = -1;
    double bestCorrelation = -2, below = 0, above = 0;
    for (long lag = low; lag <= high; ++lag) {
        double correlation = latency_correlation(e, offset, lag);
        if (correlation > bestCorrelation) {
            bestCorrelation = correlation;
            best = lag;
        }
    }
    if (best < 0 || bestCorrelation < e->threshold) {
        *relevance = bestCorrelation > 0 ? (float)bestCorrelation : 0;
        *rejectReason = REJECT_LOW_CORRELATION;
        return;
    }
    if (best == low || best == high) {
        *rejectReason = best == low ? REJECT_TOO_SMALL : REJECT_TOO_LARGE;
        return;
    }
    below = latency_correlation(e, offset, best - 1);
    above = latency_correlation(e, offset, best + 1);
    double curvature = below - 2 * bestCorrelation + above, shift = 0;
    if (below > -2 && above > -2 && curvature < 0)
        shift = 0.5 * (below - above) / curvature;
    *tau = (float)((best + shift) / e->envelopeRate);
    *relevance = (float)bestCorrelation;
    *rejectReason = REJECT_NONE;
}

/* ---- pitch tracker: the best path of salience over the filter grid ---- */

typedef struct {
    int window;        /* frames kept for backtracking (datastreamSizeFrames) */
    float jumpCost;    /* score lost per bin the pitch moves between frames: drift a semitone */
    int bins;          /* salience bins, taken from the first frame */
    double *score;     /* best path score ending at each bin */
    int *back;         /* window x bins: the bin each path came from */
    unsigned char *empty;
    long processed;
    int funnelLow, funnelHigh;
    float funnelWeight;
} DspPitchTracker;

DSP_EXPORT size_t PitchTracker_Init(float driftSeconds, int32_t transformSize, int32_t datastreamSizeFrames, float drift,
                                    float recordingFrameCrossCorrelationFactor)
{
    (void)driftSeconds; (void)recordingFrameCrossCorrelationFactor;
    DspPitchTracker *tracker = calloc(1, sizeof *tracker);
    tracker->window = datastreamSizeFrames > 0 ? datastreamSizeFrames : 1;
    tracker->jumpCost = drift / (transformSize > 0 ? transformSize : 1);
    tracker->funnelHigh = -1;
    tracker->funnelWeight = 1;
    return (size_t)tracker;
}

DSP_EXPORT void PitchTracker_Destroy(size_t obj)
{
    DspPitchTracker *tracker = (DspPitchTracker *)obj;
    free(tracker->score);
    free(tracker->back);
    free(tracker->empty);
    free(tracker);
}

/* Bins from timeMainPeak to frequencyMainPeak (the funnel) count fully, the others times width. */
DSP_EXPORT void PitchTracker_SetFunnelPriorParameters(size_t obj, int32_t timeMainPeak, int32_t frequencyMainPeak, float width)
{
    DspPitchTracker *tracker = (DspPitchTracker *)obj;
    tracker->funnelLow = timeMainPeak;
    tracker->funnelHigh = frequencyMainPeak;
    tracker->funnelWeight = width < 0 ? 0 : width > 1 ? 1 : width;
}

DSP_EXPORT void PitchTracker_ProcessNewFrame(size_t obj, const float *analysisFrame, size_t analysisFrameStart,
                                             size_t analysisFrameEnd)
{
    DspPitchTracker *t = (DspPitchTracker *)obj;
    int n = (int)(analysisFrameEnd - analysisFrameStart);
    const float *salience = analysisFrame + analysisFrameStart;
    if (n <= 0)
        return;
    if (n != t->bins) {
        free(t->score);
        free(t->back);
        free(t->empty);
        t->bins = n;
        t->score = calloc(n, sizeof(double));
        t->back = calloc((size_t)t->window * n, sizeof(int));
        t->empty = calloc(t->window, 1);
        t->processed = 0;
    }
    int slot = (int)(t->processed++ % t->window);
    int *back = t->back + (size_t)slot * n;
    double *from = malloc(n * sizeof(double)), peak = 0;
    /* the best previous score reachable at each bin, less the jump: a pass up and a pass down */
    for (int j = 0; j < n; ++j) {
        from[j] = t->score[j];
        back[j] = j;
        if (j > 0 && from[j - 1] - t->jumpCost > from[j]) {
            from[j] = from[j - 1] - t->jumpCost;
            back[j] = back[j - 1];
        }
    }
    for (int j = n - 2; j >= 0; --j)
        if (from[j + 1] - t->jumpCost > from[j]) {
            from[j] = from[j + 1] - t->jumpCost;
            back[j] = back[j + 1];
        }
    for (int j = 0; j < n; ++j)
        peak = salience[j] > peak ? salience[j] : peak;
    t->empty[slot] = peak <= 0;
    double best = -DBL_MAX;
    for (int j = 0; j < n; ++j) {
        double weight = t->funnelHigh < t->funnelLow || (j >= t->funnelLow && j <= t->funnelHigh) ? 1 : t->funnelWeight;
        t->score[j] = from[j] + (peak > 0 ? weight * salience[j] / peak : 0);
        best = t->score[j] > best ? t->score[j] : best;
    }
    for (int j = 0; j < n; ++j)
        t->score[j] -= best;
    free(from);
}

/* The bins of the latest frames, oldest first, backtracked from the best bin now; frames with no
 * salience, and frames before the first, read bin 0. */
DSP_EXPORT void PitchTracker_GetBacktrackedPitchCurveInLatestFrames(size_t obj, int32_t *outFilterGridIndices,
                                                                    size_t outStartIndices, size_t outEndIndices)
{
    DspPitchTracker *t = (DspPitchTracker *)obj;
    long count = (long)(outEndIndices - outStartIndices);
    for (long i = 0; i < count; ++i)
        outFilterGridIndices[outStartIndices + i] = 0;
    if (t->processed == 0)
        return;
    int bin = 0;
    for (int j = 1; j < t->bins; ++j)
        if (t->score[j] > t->score[bin])
            bin = j;
    for (long age = 0; age < count && age < t->window && age < t->processed; ++age) {
        int slot = (int)((t->processed - 1 - age) % t->window);
        outFilterGridIndices[outStartIndices + count - 1 - age] = t->empty[slot] ? 0 : bin;
        bin = t->back[(size_t)slot * t->bins + bin];
    }
}

/* ---- fingering estimator: a finger from each note's place among its hand's notes ---- */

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

enum { FINGER_NONE = -1, FINGER_THUMB = 0, FINGER_INDEX = 1, FINGER_LITTLE = 4, HAND_RIGHT = 2 };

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

static int fretted(const DspNote *note) { return note->stringNum > 0; }

/* Lowest and highest fret (fretted notes) or pitch (others) of the hand's notes, in its chord (same
 * start) or in the whole bag; returns how many notes were counted. */
static int hand_range(const DspFingering *e, const DspNote *note, int sameStart, int *low, int *high)
{
    int count = 0;
    for (int i = 0; i < e->count; ++i) {
        const DspNote *other = &e->notes[i];
        if (other->hand != note->hand || fretted(other) != fretted(note) || (sameStart && other->start != note->start))
            continue;
        int value = fretted(note) ? other->fretNum : other->pitch;
        if (fretted(note) && value <= 0)
            continue;
        *low = count == 0 || value < *low ? value : *low;
        *high = count == 0 || value > *high ? value : *high;
        count++;
    }
    return count;
}

DSP_EXPORT void FingeringEstimatorComputeFingering(size_t handle, int32_t instrument, int32_t is_complicated)
{
    (void)instrument; (void)is_complicated;
    DspFingering *e = (DspFingering *)handle;
    for (int i = 0; i < e->count; ++i) {
        DspNote *note = &e->notes[i];
        int low = 0, high = 0, chord = hand_range(e, note, 1, &low, &high) > 1;
        if (!chord)
            hand_range(e, note, 0, &low, &high);
        if (fretted(note)) {
            int finger = FINGER_INDEX + note->fretNum - low;
            note->fingering = note->fretNum <= 0 ? FINGER_NONE : finger > FINGER_LITTLE ? FINGER_LITTLE : finger;
            continue;
        }
        float place = high > low ? (float)(note->pitch - low) / (high - low) : 0;
        if (chord) {
            int rank = 0, size = 0;
            for (int j = 0; j < e->count; ++j)
                if (e->notes[j].hand == note->hand && !fretted(&e->notes[j]) && e->notes[j].start == note->start) {
                    size++;
                    rank += e->notes[j].pitch < note->pitch;
                }
            place = size > 1 ? (float)rank / (size - 1) : 0;
        }
        int finger = (int)lroundf(place * FINGER_LITTLE);
        note->fingering = note->hand == HAND_RIGHT ? finger : FINGER_LITTLE - finger;
    }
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
