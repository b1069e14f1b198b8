/* Stand-in for PrivarenDSP (the game's native audio library): the vector arithmetic of VectorAPI, the
 * real FFT of FFTHandle (its complex transform also serves the analysers), the resonator bank of
 * Resonators, the resampler of NativeResampler and the biquad of BiquadFilter (its coefficients; the
 * engine's output is not heard), computed for real. Arrays come as (pointer, offset, count). */
#include "PrivarenDSP.h"

#include <math.h>
#include <stdlib.h>
#include <string.h>

static size_t min_size(size_t a, size_t b) { return a < b ? a : b; }

/* ---- element-wise arithmetic ---- */

DSP_EXPORT void VectorElementWiseMultiply(const float *a, size_t aOff, size_t aN, const float *b, size_t bOff, size_t bN,
                                          float *out, size_t outOff, size_t outN)
{
    size_t n = min_size(min_size(aN, bN), outN);
    for (size_t i = 0; i < n; ++i)
        out[outOff + i] = a[aOff + i] * b[bOff + i];
}

/* Interleaved complex values (re, im). With the flag, the first pair is the packed DC and Nyquist
 * values of a real FFT and is multiplied as two reals. */
DSP_EXPORT void VectorElementWiseComplexMultiply(const float *a, size_t aOff, size_t aN, const float *b, size_t bOff,
                                                 size_t bN, float *out, size_t outOff, size_t outN,
                                                 int32_t skipMultiplicationForTheDCAndNyquistFrequencyFlag)
{
    size_t n = min_size(min_size(aN, bN), outN) / 2;
    size_t start = 0;
    if (skipMultiplicationForTheDCAndNyquistFrequencyFlag && n > 0) {
        float dc = a[aOff] * b[bOff], nyquist = a[aOff + 1] * b[bOff + 1];
        out[outOff] = dc;
        out[outOff + 1] = nyquist;
        start = 1;
    }
    for (size_t k = start; k < n; ++k) {
        float ar = a[aOff + 2 * k], ai = a[aOff + 2 * k + 1];
        float br = b[bOff + 2 * k], bi = b[bOff + 2 * k + 1];
        out[outOff + 2 * k] = ar * br - ai * bi;
        out[outOff + 2 * k + 1] = ar * bi + ai * br;
    }
}

DSP_EXPORT void VectorElementWiseAdd(const float *a, size_t aOff, size_t aN, const float *b, size_t bOff, size_t bN,
                                     float *out, size_t outOff, size_t outN)
{
    size_t n = min_size(min_size(aN, bN), outN);
    for (size_t i = 0; i < n; ++i)
        out[outOff + i] = a[aOff + i] + b[bOff + i];
}

DSP_EXPORT void VectorElementWiseSquare(const float *in, size_t inOff, size_t inN, float *out, size_t outOff, size_t outN)
{
    size_t n = min_size(inN, outN);
    for (size_t i = 0; i < n; ++i)
        out[outOff + i] = in[inOff + i] * in[inOff + i];
}

DSP_EXPORT void VectorElementWiseSqrt(const float *in, size_t inOff, size_t inN, float *out, size_t outOff, size_t outN)
{
    size_t n = min_size(inN, outN);
    for (size_t i = 0; i < n; ++i)
        out[outOff + i] = sqrtf(in[inOff + i]);
}

DSP_EXPORT void VectorElementWiseDivide(const float *a, size_t aOff, size_t aN, const float *b, size_t bOff, size_t bN,
                                        float *out, size_t outOff, size_t outN)
{
    size_t n = min_size(min_size(aN, bN), outN);
    for (size_t i = 0; i < n; ++i)
        out[outOff + i] = a[aOff + i] / b[bOff + i];
}

/* Stores the value at every skipByElements-th element (every element for 0 or 1). */
DSP_EXPORT void VectorFill(float *out, size_t outOff, size_t outN, float value, int32_t skipByElements)
{
    size_t stride = skipByElements > 1 ? (size_t)skipByElements : 1;
    for (size_t i = 0; i < outN; i += stride)
        out[outOff + i] = value;
}

DSP_EXPORT void VectorScalarMultiply(const float *in, size_t inOff, size_t inN, float scalar, float *out, size_t outOff,
                                     size_t outN)
{
    size_t n = min_size(inN, outN);
    for (size_t i = 0; i < n; ++i)
        out[outOff + i] = in[inOff + i] * scalar;
}

DSP_EXPORT void VectorScalarAdd(const float *in, size_t inOff, size_t inN, float scalar, float *out, size_t outOff,
                                size_t outN)
{
    size_t n = min_size(inN, outN);
    for (size_t i = 0; i < n; ++i)
        out[outOff + i] = in[inOff + i] + scalar;
}

/* Values below the limit become the limit. */
DSP_EXPORT void VectorClampBelow(const float *in, size_t inOff, size_t inN, float limit, float *out, size_t outOff,
                                 size_t outN)
{
    size_t n = min_size(inN, outN);
    for (size_t i = 0; i < n; ++i)
        out[outOff + i] = in[inOff + i] < limit ? limit : in[inOff + i];
}

/* Values above the limit become the limit. */
DSP_EXPORT void VectorClampAbove(const float *in, size_t inOff, size_t inN, float limit, float *out, size_t outOff,
                                 size_t outN)
{
    size_t n = min_size(inN, outN);
    for (size_t i = 0; i < n; ++i)
        out[outOff + i] = in[inOff + i] > limit ? limit : in[inOff + i];
}

/* Pairs (magnitude, phase) become (re, im). */
DSP_EXPORT void VectorPolarToCartesian(const float *in, size_t inOff, size_t inN, float *out, size_t outOff, size_t outN)
{
    size_t pairs = min_size(inN, outN) / 2;
    for (size_t k = 0; k < pairs; ++k) {
        float magnitude = in[inOff + 2 * k], phase = in[inOff + 2 * k + 1];
        out[outOff + 2 * k] = magnitude * cosf(phase);
        out[outOff + 2 * k + 1] = magnitude * sinf(phase);
    }
}

/* Pairs (re, im) become (magnitude, phase). */
DSP_EXPORT void VectorCartesianToPolar(const float *in, size_t inOff, size_t inN, float *out, size_t outOff, size_t outN)
{
    size_t pairs = min_size(inN, outN) / 2;
    for (size_t k = 0; k < pairs; ++k) {
        float re = in[inOff + 2 * k], im = in[inOff + 2 * k + 1];
        out[outOff + 2 * k] = hypotf(re, im);
        out[outOff + 2 * k + 1] = atan2f(im, re);
    }
}

/* ---- reductions ---- */

static const float *median_values;

static int compare_by_value(const void *left, const void *right)
{
    int32_t a = *(const int32_t *)left, b = *(const int32_t *)right;
    float va = median_values[a], vb = median_values[b];
    if (va < vb) return -1;
    if (va > vb) return 1;
    return a < b ? -1 : a > b;
}

/* The value where the weights, summed in ascending order of value, first reach weightThreshold of
 * their total. The sorted element indices are left in the index output. NaN when there is nothing to
 * weigh. */
DSP_EXPORT float VectorWeightedMedian(const float *in, size_t inOff, size_t inN, const float *weights, size_t wOff,
                                      size_t wN, float weightThreshold, int32_t *outIdx, size_t outOff, size_t outN)
{
    size_t n = min_size(inN, wN);
    if (n == 0)
        return NAN;
    int32_t *order = malloc(n * sizeof *order);
    for (size_t i = 0; i < n; ++i)
        order[i] = (int32_t)i;
    median_values = in + inOff;
    qsort(order, n, sizeof *order, compare_by_value);
    double total = 0;
    for (size_t i = 0; i < n; ++i)
        total += weights[wOff + i];
    float result = NAN;
    if (total > 0) {
        double target = weightThreshold * total, sum = 0;
        for (size_t i = 0; i < n; ++i) {
            sum += weights[wOff + order[i]];
            if (sum >= target) {
                result = in[inOff + order[i]];
                break;
            }
        }
    }
    if (outIdx)
        for (size_t i = 0; i < min_size(n, outN); ++i)
            outIdx[outOff + i] = order[i];
    free(order);
    return result;
}

DSP_EXPORT float VectorSumOfElements(const float *in, size_t inOff, size_t inN)
{
    double sum = 0;
    for (size_t i = 0; i < inN; ++i)
        sum += in[inOff + i];
    return (float)sum;
}

DSP_EXPORT float VectorSumOfSquares(const float *in, size_t inOff, size_t inN)
{
    double sum = 0;
    for (size_t i = 0; i < inN; ++i)
        sum += (double)in[inOff + i] * in[inOff + i];
    return (float)sum;
}

DSP_EXPORT float VectorMaxValue(const float *in, size_t inOff, size_t inN, float defaultValueIfVectorEmpty)
{
    if (inN == 0)
        return defaultValueIfVectorEmpty;
    float best = in[inOff];
    for (size_t i = 1; i < inN; ++i)
        if (in[inOff + i] > best)
            best = in[inOff + i];
    return best;
}

DSP_EXPORT float VectorMinValue(const float *in, size_t inOff, size_t inN, float defaultValueIfVectorEmpty)
{
    if (inN == 0)
        return defaultValueIfVectorEmpty;
    float best = in[inOff];
    for (size_t i = 1; i < inN; ++i)
        if (in[inOff + i] < best)
            best = in[inOff + i];
    return best;
}

/* Index of the first largest element, counted from the offset. */
DSP_EXPORT size_t VectorMaxValueIndex(const float *in, size_t inOff, size_t inN)
{
    size_t best = 0;
    for (size_t i = 1; i < inN; ++i)
        if (in[inOff + i] > in[inOff + best])
            best = i;
    return best;
}

/* ---- real FFT ----
 * Forward: the spectrum of n real samples divided by n, packed in place as
 *   [0] = DC, [1] = Nyquist (both real), [2k], [2k+1] = re, im of bin k for 0 < k < n/2.
 * Inverse: the unscaled sum over all bins (conjugate-symmetric), so Inverse(Forward(x)) == x. */

typedef struct {
    int n;
    double *re;
    double *im;
} DspFFT;

static int is_power_of_two(int n) { return n > 0 && (n & (n - 1)) == 0; }

/* In-place complex transform without scaling; sign -1 forward, +1 inverse (also used by the analysers). */
void dsp_fft(double *re, double *im, int n, int sign)
{
    if (is_power_of_two(n)) {
        for (int i = 1, j = 0; i < n; ++i) {
            int bit = n >> 1;
            for (; j & bit; bit >>= 1)
                j ^= bit;
            j ^= bit;
            if (i < j) {
                double t = re[i]; re[i] = re[j]; re[j] = t;
                t = im[i]; im[i] = im[j]; im[j] = t;
            }
        }
        for (int length = 2; length <= n; length <<= 1) {
            double angle = sign * 2 * M_PI / length;
            for (int start = 0; start < n; start += length) {
                for (int k = 0; k < length / 2; ++k) {
                    double wr = cos(angle * k), wi = sin(angle * k);
                    int a = start + k, b = a + length / 2;
                    double xr = re[b] * wr - im[b] * wi, xi = re[b] * wi + im[b] * wr;
                    re[b] = re[a] - xr; im[b] = im[a] - xi;
                    re[a] += xr; im[a] += xi;
                }
            }
        }
    } else {
        double *outRe = calloc((size_t)(n > 0 ? n : 1), sizeof(double));
        double *outIm = calloc((size_t)(n > 0 ? n : 1), sizeof(double));
        for (int k = 0; k < n; ++k)
            for (int t = 0; t < n; ++t) {
                double angle = sign * 2 * M_PI * (double)k * t / n;
                outRe[k] += re[t] * cos(angle) - im[t] * sin(angle);
                outIm[k] += re[t] * sin(angle) + im[t] * cos(angle);
            }
        memcpy(re, outRe, n * sizeof(double));
        memcpy(im, outIm, n * sizeof(double));
        free(outRe);
        free(outIm);
    }
}

DSP_EXPORT size_t FFTInit(int32_t size)
{
    if (size < 2)
        return 0;
    DspFFT *fft = calloc(1, sizeof *fft);
    fft->n = size;
    fft->re = calloc(size, sizeof(double));
    fft->im = calloc(size, sizeof(double));
    return (size_t)fft;
}

DSP_EXPORT void FFTDestroy(size_t handle)
{
    DspFFT *fft = (DspFFT *)handle;
    if (!fft)
        return;
    free(fft->re);
    free(fft->im);
    free(fft);
}

DSP_EXPORT void FFTForwardReal(size_t handle, float *data, size_t offset, size_t count)
{
    DspFFT *fft = (DspFFT *)handle;
    int n = fft->n;
    if (count < (size_t)n)
        return;
    float *x = data + offset;
    for (int i = 0; i < n; ++i) {
        fft->re[i] = x[i];
        fft->im[i] = 0;
    }
    dsp_fft(fft->re, fft->im, n, -1);
    x[0] = (float)(fft->re[0] / n);
    x[1] = n % 2 == 0 ? (float)(fft->re[n / 2] / n) : 0.0f;
    for (int k = 1; 2 * k + 1 < n; ++k) {
        x[2 * k] = (float)(fft->re[k] / n);
        x[2 * k + 1] = (float)(fft->im[k] / n);
    }
}

DSP_EXPORT void FFTInverseReal(size_t handle, float *data, size_t offset, size_t count)
{
    DspFFT *fft = (DspFFT *)handle;
    int n = fft->n;
    if (count < (size_t)n)
        return;
    float *x = data + offset;
    memset(fft->re, 0, n * sizeof(double));
    memset(fft->im, 0, n * sizeof(double));
    fft->re[0] = x[0];
    if (n % 2 == 0)
        fft->re[n / 2] = x[1];
    for (int k = 1; 2 * k + 1 < n; ++k) {
        fft->re[k] = x[2 * k];
        fft->im[k] = x[2 * k + 1];
        fft->re[n - k] = x[2 * k];
        fft->im[n - k] = -x[2 * k + 1];
    }
    dsp_fft(fft->re, fft->im, n, +1);
    for (int i = 0; i < n; ++i)
        x[i] = (float)fft->re[i];
}

/* ---- resonator bank ----
 * Comb resonators y_k[t] = alpha_k * y_k[t - period_k] + (1 - alpha_k) * x[t], one per period. Each
 * Process runs over the input, writes each resonator's last output, each resonator's energy (a leaky
 * sum of y^2 with the decay) to the states and the input's leaky energy to energy. The delay lines
 * keep their contents between calls until Reset. */

typedef struct {
    int count;
    int *periods;
    float *gains;
    float decay;
    float **lines; /* circular history of each resonator, period_k long */
    int *positions;
} DspResonators;

static void resonators_free_lines(DspResonators *r)
{
    for (int k = 0; k < r->count; ++k)
        free(r->lines[k]);
    free(r->lines);
    free(r->positions);
    free(r->periods);
    free(r->gains);
}

static void resonators_setup(DspResonators *r, const int32_t *periods, size_t pOff, size_t pN, const float *gains,
                             size_t gOff, size_t gN, float decay)
{
    int count = (int)min_size(pN, gN);
    r->count = count;
    r->decay = decay;
    r->periods = calloc(count ? count : 1, sizeof(int));
    r->gains = calloc(count ? count : 1, sizeof(float));
    r->lines = calloc(count ? count : 1, sizeof(float *));
    r->positions = calloc(count ? count : 1, sizeof(int));
    for (int k = 0; k < count; ++k) {
        int period = periods[pOff + k] > 0 ? periods[pOff + k] : 1;
        r->periods[k] = period;
        r->gains[k] = gains[gOff + k];
        r->lines[k] = calloc(period, sizeof(float));
    }
}

DSP_EXPORT size_t ResonatorsInit(const int32_t *periods, size_t pOff, size_t pN, const float *gains, size_t gOff,
                                 size_t gN, float decay)
{
    DspResonators *r = calloc(1, sizeof *r);
    resonators_setup(r, periods, pOff, pN, gains, gOff, gN, decay);
    return (size_t)r;
}

DSP_EXPORT void ResonatorsDestroy(size_t handle)
{
    DspResonators *r = (DspResonators *)handle;
    if (!r)
        return;
    resonators_free_lines(r);
    free(r);
}

DSP_EXPORT void ResonatorsReset(size_t handle)
{
    DspResonators *r = (DspResonators *)handle;
    for (int k = 0; k < r->count; ++k) {
        memset(r->lines[k], 0, r->periods[k] * sizeof(float));
        r->positions[k] = 0;
    }
}

DSP_EXPORT void ResonatorsChangeParametersAndReset(size_t handle, const int32_t *periods, size_t pOff, size_t pN,
                                                   const float *gains, size_t gOff, size_t gN, float decay)
{
    DspResonators *r = (DspResonators *)handle;
    resonators_free_lines(r);
    resonators_setup(r, periods, pOff, pN, gains, gOff, gN, decay);
}

DSP_EXPORT void ResonatorsProcess(size_t handle, const float *in, size_t inOff, size_t inN, float *out, size_t outOff,
                                  size_t outN, float *states, size_t stOff, size_t stN, float *energy)
{
    DspResonators *r = (DspResonators *)handle;
    double inputEnergy = 0;
    for (size_t t = 0; t < inN; ++t)
        inputEnergy = r->decay * inputEnergy + (double)in[inOff + t] * in[inOff + t];
    for (int k = 0; k < r->count; ++k) {
        float alpha = r->gains[k], last = 0;
        double resonatorEnergy = 0;
        float *line = r->lines[k];
        int period = r->periods[k], position = r->positions[k];
        for (size_t t = 0; t < inN; ++t) {
            /* line[position] holds the output of period samples ago */
            float y = alpha * line[position] + (1 - alpha) * in[inOff + t];
            line[position] = y;
            position = (position + 1) % period;
            resonatorEnergy = r->decay * resonatorEnergy + (double)y * y;
            last = y;
        }
        r->positions[k] = position;
        if ((size_t)k < outN)
            out[outOff + k] = last;
        if (states && (size_t)k < stN)
            states[stOff + k] = (float)resonatorEnergy;
    }
    if (energy)
        *energy = (float)inputEnergy;
}

/* The history of one resonator, oldest first, padded with zeros; normalized to a peak of one. */
DSP_EXPORT void ResonatorsGetState(size_t handle, int32_t index, float *state, size_t stOff, size_t stN, int32_t normalize)
{
    DspResonators *r = (DspResonators *)handle;
    memset(state + stOff, 0, stN * sizeof(float));
    if (index < 0 || index >= r->count)
        return;
    int period = r->periods[index];
    float peak = 0;
    for (int i = 0; i < period && (size_t)i < stN; ++i) {
        float value = r->lines[index][(r->positions[index] + i) % period];
        state[stOff + i] = value;
        if (fabsf(value) > peak)
            peak = fabsf(value);
    }
    if (normalize && peak > 0)
        for (int i = 0; i < period && (size_t)i < stN; ++i)
            state[stOff + i] /= peak;
}

/* ---- resampler: linear interpolation, continuous across calls ---- */

typedef struct {
    double step;     /* source samples per output sample */
    double position; /* next output's position in the current input block; -1..0 lies after the last sample */
    float last;      /* last sample of the previous block */
} DspResampler;

DSP_EXPORT size_t ResamplerInit(int32_t sourceRate, int32_t destinationRate, int32_t maxInputLength, double quality)
{
    (void)maxInputLength;
    (void)quality;
    if (sourceRate <= 0 || destinationRate <= 0)
        return 0;
    DspResampler *r = calloc(1, sizeof *r);
    r->step = (double)sourceRate / destinationRate;
    return (size_t)r;
}

DSP_EXPORT size_t ResamplerDestroy(size_t handle)
{
    free((void *)handle);
    return 0;
}

/* Returns the number of samples written to the output. */
DSP_EXPORT int32_t ResamplerProcess(size_t handle, const float *in, size_t inOff, size_t inN, float *out, size_t outOff,
                                    size_t outN)
{
    DspResampler *r = (DspResampler *)handle;
    if (inN == 0)
        return 0;
    const float *x = in + inOff;
    size_t written = 0;
    while (written < outN && r->position <= (double)inN - 1) {
        double floorPos = floor(r->position);
        long index = (long)floorPos;
        double fraction = r->position - floorPos;
        float a = index < 0 ? r->last : x[index];
        float b = index + 1 < (long)inN ? x[index + 1] : x[inN - 1];
        out[outOff + written++] = (float)(a + (b - a) * fraction);
        r->position += r->step;
    }
    r->position -= (double)inN;
    if (r->position < -1)
        r->position = -1; /* output was full: the rest of this block is dropped */
    r->last = x[inN - 1];
    return (int32_t)written;
}

/* ---- biquad (RBJ cookbook): param1 frequency (cycles per sample if below 1, else Hz at the engine
 * rate), param2 Q, param3 gain in dB for peak and shelves ---- */

typedef struct {
    int type;
    int enabled;
    double b0, b1, b2, a1, a2;
    double z1, z2;
} DspBiquad;

static void biquad_set(DspBiquad *f, float param1, float param2, float param3)
{
    double frequency = param1 < 1 ? param1 : param1 / DSP_SAMPLE_RATE;
    if (frequency <= 0) frequency = 1e-4;
    if (frequency >= 0.5) frequency = 0.4999;
    double q = param2 > 0 ? param2 : 0.7071;
    double w = 2 * M_PI * frequency, cw = cos(w), sw = sin(w), alpha = sw / (2 * q);
    double A = pow(10, param3 / 40.0);
    double b0, b1, b2, a0, a1, a2;
    switch (f->type) {
    case 0: b0 = (1 - cw) / 2; b1 = 1 - cw; b2 = b0; a0 = 1 + alpha; a1 = -2 * cw; a2 = 1 - alpha; break;
    case 1: b0 = (1 + cw) / 2; b1 = -(1 + cw); b2 = b0; a0 = 1 + alpha; a1 = -2 * cw; a2 = 1 - alpha; break;
    case 2: b0 = alpha; b1 = 0; b2 = -alpha; a0 = 1 + alpha; a1 = -2 * cw; a2 = 1 - alpha; break;
    case 3: b0 = 1; b1 = -2 * cw; b2 = 1; a0 = 1 + alpha; a1 = -2 * cw; a2 = 1 - alpha; break;
    case 4: b0 = 1 + alpha * A; b1 = -2 * cw; b2 = 1 - alpha * A; a0 = 1 + alpha / A; a1 = -2 * cw; a2 = 1 - alpha / A; break;
    case 5: {
        double s = 2 * sqrt(A) * alpha;
        b0 = A * ((A + 1) - (A - 1) * cw + s); b1 = 2 * A * ((A - 1) - (A + 1) * cw); b2 = A * ((A + 1) - (A - 1) * cw - s);
        a0 = (A + 1) + (A - 1) * cw + s; a1 = -2 * ((A - 1) + (A + 1) * cw); a2 = (A + 1) + (A - 1) * cw - s;
        break;
    }
    case 6: {
        double s = 2 * sqrt(A) * alpha;
        b0 = A * ((A + 1) + (A - 1) * cw + s); b1 = -2 * A * ((A - 1) + (A + 1) * cw); b2 = A * ((A + 1) + (A - 1) * cw - s);
        a0 = (A + 1) - (A - 1) * cw + s; a1 = 2 * ((A - 1) - (A + 1) * cw); a2 = (A + 1) - (A - 1) * cw - s;
        break;
    }
    default: b0 = 1; b1 = b2 = 0; a0 = 1; a1 = a2 = 0; break;
    }
    f->b0 = b0 / a0; f->b1 = b1 / a0; f->b2 = b2 / a0; f->a1 = a1 / a0; f->a2 = a2 / a0;
}

DSP_EXPORT size_t BiquadInit(int32_t type, float param1, float param2, float param3)
{
    DspBiquad *f = calloc(1, sizeof *f);
    f->type = type;
    f->enabled = 1;
    biquad_set(f, param1, param2, param3);
    return (size_t)f;
}

DSP_EXPORT void BiquadDestroy(size_t handle) { free((void *)handle); }

DSP_EXPORT void BiquadSetEnabled(size_t handle, int32_t enabled)
{
    DspBiquad *f = (DspBiquad *)handle;
    dsp_lock();
    f->enabled = enabled != 0;
    dsp_unlock();
}

DSP_EXPORT void BiquadSetParams(size_t handle, float param1, float param2, float param3)
{
    DspBiquad *f = (DspBiquad *)handle;
    dsp_lock();
    biquad_set(f, param1, param2, param3);
    dsp_unlock();
}
