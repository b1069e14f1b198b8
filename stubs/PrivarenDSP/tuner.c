/* Stand-in for PrivarenDSP (the game's native audio library): the string tuner behind the game's
 * Drasaren.WelEvaluator.Tuner. Like the other analysers here it detects nothing: it keeps the strings'
 * frequencies, the mode, the note range and the instrument it is given, takes the microphone's samples
 * without analysing them, and its state always says that no note is heard (no string, no wrong string,
 * nothing in tune) with an empty history of readings (every reading -FLT_MAX, "none"). */
#include "PrivarenDSP.h"

#include <float.h>
#include <stdlib.h>
#include <string.h>

#define TUNER_MAX_NOTES 16

typedef struct {
    int32_t minNote;
    int32_t maxNote;
    int32_t sampleRate;
    int32_t instrument;
    int32_t mode;
    int32_t noteCount;
    float notes[TUNER_MAX_NOTES];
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

DSP_EXPORT size_t Tuner_Init(int32_t minNote, int32_t maxNote, int32_t sampleRate)
{
    DspTuner *tuner = (DspTuner *)calloc(1, sizeof(DspTuner));
    tuner->minNote = minNote;
    tuner->maxNote = maxNote;
    tuner->sampleRate = sampleRate;
    tuner->mode = -1;
    return (size_t)tuner;
}

DSP_EXPORT void Tuner_Destroy(size_t tuner) { free((void *)tuner); }

DSP_EXPORT void Tuner_ProcessSamples(size_t tuner, const float *samples, size_t start, size_t end)
{
    (void)tuner; (void)samples; (void)start; (void)end;
}

DSP_EXPORT void Tuner_SetTuningNotes(size_t handle, const float *frequencies, int32_t count)
{
    DspTuner *tuner = (DspTuner *)handle;
    if (count < 0) count = 0;
    if (count > TUNER_MAX_NOTES) count = TUNER_MAX_NOTES;
    tuner->noteCount = count;
    if (count > 0) memcpy(tuner->notes, frequencies, (size_t)count * sizeof(float));
}

DSP_EXPORT void Tuner_SetMode(size_t handle, int32_t mode) { ((DspTuner *)handle)->mode = mode; }

DSP_EXPORT void Tuner_SetMinAndMaxNote(size_t handle, int32_t minNote, int32_t maxNote, int32_t instrument)
{
    DspTuner *tuner = (DspTuner *)handle;
    tuner->minNote = minNote;
    tuner->maxNote = maxNote;
    tuner->instrument = instrument;
}

DSP_EXPORT void Tuner_ResetNotePresenceAndCounters(size_t tuner) { (void)tuner; }

DSP_EXPORT void Tuner_GetState(size_t tuner, DspTunerState *state, float *tuningOutputs, int32_t tuningOutputCount)
{
    (void)tuner;
    state->currentNote = -1;
    state->canHearANote = 0;
    state->currentTuningOutputId = 0;
    state->frequencyDifference = 0.0f;
    state->inTuneRatio = 0.0f;
    state->possibleWrongStringId = -1;
    for (int32_t i = 0; i < tuningOutputCount; ++i)
        tuningOutputs[i] = -FLT_MAX;
}
