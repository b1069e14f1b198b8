/* Stand-in for PrivarenDSP (the game's native audio library): the string tuner behind the game's
 * Drasaren.WelEvaluator.Tuner. It gathers the microphone's samples and, every hop (about 43 ms), finds
 * the pitch of the last ~85 ms by YIN (the cumulative mean normalised difference, its first dip under
 * 0.15 between the periods of the highest and the lowest note of its range, refined by a parabola);
 * under a level (-60 dBFS RMS) there is no pitch. The note is heard once two readings in a row have a
 * pitch and no longer after three without. In automatic mode (-1) the string heard is the tuning note
 * nearest the pitch; in manual mode it is the string chosen, and the nearest string, when another one
 * within 50 cents, is the possible wrong string. The state gives the offset from the string heard in
 * cents, the ratio of recent readings within 7 cents (each reading moves it a tenth of the way), and a
 * ring of readings in semitones off the string (-FLT_MAX, the managed float.MinValue, where nothing was
 * heard). Resetting forgets the note heard and the in-tune ratio. */
#include "PrivarenDSP.h"

#include <float.h>
#include <math.h>
#include <stdlib.h>
#include <string.h>

#define TUNER_MAX_NOTES 16
#define TUNER_OUTPUTS 128
#define TUNER_LEVEL 0.001f
#define TUNER_THRESHOLD 0.15f
#define TUNER_IN_TUNE_CENTS 7.0f
#define TUNER_WRONG_STRING_CENTS 50.0f

typedef struct {
    int32_t minNote;
    int32_t maxNote;
    int32_t sampleRate;
    int32_t instrument;
    int32_t mode;
    int32_t noteCount;
    float notes[TUNER_MAX_NOTES];
    int window;                 /* samples analysed at each reading */
    int hop;                    /* samples between readings */
    float *buffer;              /* the latest window samples */
    int filled;                 /* samples in the buffer */
    int sinceReading;           /* samples since the last reading */
    float *difference;
    int pitched, unpitched;     /* readings in a row with and without a pitch */
    int heard;                  /* the note is heard */
    int currentNote;
    float cents;
    float inTuneRatio;
    int wrongString;
    int outputId;
    float outputs[TUNER_OUTPUTS];
} DspTuner;

/* Tuner.NativeState (sequential layout). */
typedef struct {
    int32_t currentNote;
    int32_t canHearANote;
    int32_t currentTuningOutputId;
    float frequencyDifference;
    float inTuneRatio;
    int32_t possibleWrongStringId;
} DspTunerState;

static double midi_to_hz(double midi) { return 440.0 * pow(2.0, (midi - 69) / 12); }

static void tuner_forget(DspTuner *tuner)
{
    tuner->pitched = tuner->unpitched = 0;
    tuner->heard = 0;
    tuner->currentNote = -1;
    tuner->cents = 0;
    tuner->inTuneRatio = 0;
    tuner->wrongString = -1;
}

DSP_EXPORT size_t Tuner_Init(int32_t minNote, int32_t maxNote, int32_t sampleRate)
{
    DspTuner *tuner = (DspTuner *)calloc(1, sizeof(DspTuner));
    tuner->minNote = minNote;
    tuner->maxNote = maxNote;
    tuner->sampleRate = sampleRate > 0 ? sampleRate : DSP_SAMPLE_RATE;
    tuner->mode = -1;
    tuner->window = 1;
    while (tuner->window < tuner->sampleRate / 12)
        tuner->window *= 2;
    tuner->hop = tuner->window / 2;
    tuner->buffer = calloc(tuner->window, sizeof(float));
    tuner->difference = calloc(tuner->window, sizeof(float));
    for (int i = 0; i < TUNER_OUTPUTS; ++i)
        tuner->outputs[i] = -FLT_MAX;
    tuner_forget(tuner);
    return (size_t)tuner;
}

DSP_EXPORT void Tuner_Destroy(size_t handle)
{
    DspTuner *tuner = (DspTuner *)handle;
    free(tuner->buffer);
    free(tuner->difference);
    free(tuner);
}

/* The pitch in Hz of the window by YIN, 0 for none. */
static float tuner_pitch(DspTuner *t)
{
    int n = t->window;
    double energy = 0;
    for (int i = 0; i < n; ++i)
        energy += (double)t->buffer[i] * t->buffer[i];
    if (sqrt(energy / n) < TUNER_LEVEL || t->maxNote < t->minNote)
        return 0;
    int shortest = (int)floor(t->sampleRate / midi_to_hz(t->maxNote + 1));
    int longest = (int)ceil(t->sampleRate / midi_to_hz(t->minNote - 1));
    if (shortest < 2)
        shortest = 2;
    if (longest > n / 2)
        longest = n / 2;
    int width = n - longest;
    float *d = t->difference;
    double running = 0;
    d[0] = 1;
    for (int lag = 1; lag <= longest + 1 && lag < n; ++lag) {
        double sum = 0;
        for (int i = 0; i < width; ++i) {
            double delta = t->buffer[i] - t->buffer[i + lag];
            sum += delta * delta;
        }
        running += sum;
        d[lag] = running > 0 ? (float)(sum * lag / running) : 1;
    }
    int found = 0;
    for (int lag = shortest; lag <= longest; ++lag) {
        if (d[lag] < TUNER_THRESHOLD) {
            while (lag + 1 <= longest && d[lag + 1] < d[lag])
                lag++;
            found = lag;
            break;
        }
    }
    if (!found)
        return 0;
    double below = d[found - 1], at = d[found], above = d[found + 1], curvature = below - 2 * at + above;
    double period = found + (curvature > 0 ? 0.5 * (below - above) / curvature : 0);
    return (float)(t->sampleRate / period);
}

/* Cents from a tuning note to the frequency. */
static float cents_from(float note, float frequency) { return (float)(1200 * log2(frequency / note)); }

/* One reading of the window. */
static void tuner_read(DspTuner *t)
{
    float frequency = t->noteCount > 0 ? tuner_pitch(t) : 0;
    if (frequency > 0) {
        t->pitched++;
        t->unpitched = 0;
    } else {
        t->unpitched++;
        t->pitched = 0;
    }
    if (t->pitched >= 2)
        t->heard = 1;
    else if (t->unpitched >= 3)
        t->heard = 0;
    float reading = -FLT_MAX;
    if (t->heard && frequency > 0) {
        int nearest = 0;
        for (int i = 1; i < t->noteCount; ++i)
            if (fabsf(cents_from(t->notes[i], frequency)) < fabsf(cents_from(t->notes[nearest], frequency)))
                nearest = i;
        int note = t->mode >= 0 && t->mode < t->noteCount ? t->mode : nearest;
        if (note != t->currentNote)
            t->inTuneRatio = 0;
        t->currentNote = note;
        t->cents = cents_from(t->notes[note], frequency);
        t->wrongString = note != nearest && fabsf(cents_from(t->notes[nearest], frequency)) <= TUNER_WRONG_STRING_CENTS
                             ? nearest : -1;
        t->inTuneRatio += 0.1f * ((fabsf(t->cents) <= TUNER_IN_TUNE_CENTS ? 1.0f : 0.0f) - t->inTuneRatio);
        reading = t->cents / 100;
    } else if (!t->heard) {
        t->currentNote = -1;
        t->wrongString = -1;
    }
    t->outputs[t->outputId] = reading;
    t->outputId = (t->outputId + 1) % TUNER_OUTPUTS;
}

DSP_EXPORT void Tuner_ProcessSamples(size_t handle, const float *samples, size_t start, size_t end)
{
    DspTuner *t = (DspTuner *)handle;
    while (start < end) {
        int count = t->hop - t->sinceReading;
        if ((size_t)count > end - start)
            count = (int)(end - start);
        int kept = t->filled + count > t->window ? t->window - count : t->filled;
        memmove(t->buffer, t->buffer + t->filled - kept, kept * sizeof(float));
        memcpy(t->buffer + kept, samples + start, count * sizeof(float));
        t->filled = kept + count;
        start += count;
        t->sinceReading += count;
        if (t->sinceReading >= t->hop) {
            t->sinceReading = 0;
            if (t->filled == t->window)
                tuner_read(t);
        }
    }
}

DSP_EXPORT void Tuner_SetTuningNotes(size_t handle, const float *frequencies, int32_t count)
{
    DspTuner *tuner = (DspTuner *)handle;
    if (count < 0) count = 0;
    if (count > TUNER_MAX_NOTES) count = TUNER_MAX_NOTES;
    tuner->noteCount = count;
    if (count > 0) memcpy(tuner->notes, frequencies, (size_t)count * sizeof(float));
    tuner_forget(tuner);
}

DSP_EXPORT void Tuner_SetMode(size_t handle, int32_t mode) { ((DspTuner *)handle)->mode = mode; }

DSP_EXPORT void Tuner_SetMinAndMaxNote(size_t handle, int32_t minNote, int32_t maxNote, int32_t instrument)
{
    DspTuner *tuner = (DspTuner *)handle;
    tuner->minNote = minNote;
    tuner->maxNote = maxNote;
    tuner->instrument = instrument;
}

DSP_EXPORT void Tuner_ResetNotePresenceAndCounters(size_t tuner) { tuner_forget((DspTuner *)tuner); }

DSP_EXPORT void Tuner_GetState(size_t handle, DspTunerState *state, float *tuningOutputs, int32_t tuningOutputCount)
{
    DspTuner *t = (DspTuner *)handle;
    state->currentNote = t->heard ? t->currentNote : -1;
    state->canHearANote = t->heard;
    state->currentTuningOutputId = t->outputId;
    state->frequencyDifference = t->heard ? t->cents : 0.0f;
    state->inTuneRatio = t->inTuneRatio;
    state->possibleWrongStringId = t->heard ? t->wrongString : -1;
    for (int32_t i = 0; i < tuningOutputCount; ++i)
        tuningOutputs[i] = i < TUNER_OUTPUTS ? t->outputs[i] : -FLT_MAX;
}
