/*
 * Draws a sung pitch curve on a staff with a Unity particle system, and recolours and repositions
 * its particles from the latest voice evaluation data. InitParticleSystem must run first, because
 * it creates and caches the system. On each update, UpdateVoiceEvaluationState copies the
 * evaluation state, can pull its midi values toward whole semitones, and pushes the curve object's
 * x and the target midi into two aligned queues. ModifyParticleProperties sets colour, size,
 * lifetime and emission for new particles. UpdateParticles moves particles already emitted by
 * interpolating midi between buffered x keys and converting midi to staff y, with magnification
 * near the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using UnityEngine;
using Drasaren.WelEvaluator;
using Drasaren.DSPUtilities;

public class PitchCurve : MonoBehaviour
{
    /// <summary>
    /// Prefab whose gameObject InitParticleSystem instantiates on the staff's cursor line.
    /// </summary>
    [SerializeField]
    private RectTransform pitchCurveParticles;
    private ParticleSystem pitchCurveParticleSystem;
    /// <summary>
    /// Scratch array that GetParticles fills and SetParticles writes back in UpdateParticles; it is
    /// sized in InitParticleSystem.
    /// </summary>
    private ParticleSystem.Particle[] emittedParticles;
    private GameObject pitchCurveGo;
    private RectTransform pitchCurveTransf;
    /// <summary>
    /// Filled by CloneTo in UpdateVoiceEvaluationState; the other public methods read it, and
    /// QuantizePitchCurve rewrites its midi array in place.
    /// </summary>
    private VoiceEvaluationState voiceEvaluationState = new VoiceEvaluationState();
    /// <summary>
    /// Lifetime is scaled by 0.58 / playbackSpeed and emission rate by playbackSpeed / 0.47, so at
    /// those speeds the base values apply unchanged.
    /// </summary>
    private const float PlaybackSpeedLifetimeReference = 0.58f;
    private const float PlaybackSpeedEmissionRateReference = 0.47f;
    /// <summary>
    /// Local y of the curve at the previous ModifyParticleProperties call; while prevCurveYSet is
    /// false, the emission rate is left as it is.
    /// </summary>
    private float prevCurveY = 0.0f;
    private bool prevCurveYSet = false;

    /// <summary>
    /// Weight the previous start colour keeps in each smoothing step; 0.5 blends old and new
    /// equally.
    /// </summary>
    private float pColorSmoothCoeff = 0.5f; //used to smoothen the color
    private const int frameBufferLen = 10;
    /// <summary>
    /// Serves as a semitone distance from the target and, multiplied by VerticalPixelsPerStep, as
    /// the half-height of a screen band around the target y.
    /// </summary>
    private const float magnifyThresholdSemitones = 1.0f; //in semitones around the targetMidi point to magnify y-position changes
    private const float magnificationFactor = 1.0f;
    /// <summary>
    /// Slope of NormalizedSigmoidMap: a fractional semitone is spread over sigmoid inputs from -6
    /// to 6.
    /// </summary>
    private const float SigmoidCropAbs = 6.0f;
    private float baseEmissionRate = 100f;

    /// <summary>
    /// Reused for the curve head; only y is ever written, so x and z stay 0.
    /// </summary>
    private Vector3 pitchCurvePosition = new Vector3(0, 0, 0);

    /// <summary>
    /// Both queues get one entry per UpdateVoiceEvaluationState call and are capped at
    /// frameBufferLen, so position k in each refers to the same update.
    /// </summary>
    private Queue<float> particleSystemXPosBuff = new Queue<float>(frameBufferLen); //frame buffer used to interpolate prticule midi values from pitch curve
    private Queue<float?> targetAtUpdates = new Queue<float?>(frameBufferLen); //frame buffer used to interpolate prticule midi values from pitch curve
    private float pitchError;
    /// <summary>
    /// Errors at or below 0.3 give the pure low-error colour.
    /// </summary>
    private float tinyError = 0.3f;
    private float baseLifetime;
    /// <summary>
    /// floorPitch, ceilPitch and useSharps are set by GetScreenYPositionFromMidiNote and then read
    /// by GetScreenYPositionFromMidiNoteForAScale, so that order must be kept.
    /// </summary>
    private MusicXMLUtils.Structure.Pitch floorPitch;
    private MusicXMLUtils.Structure.Pitch ceilPitch;
    private bool useSharps;
    private bool enablePitchCurveGraphicalQuantization = false;

    public void InitParticleSystem(Staff staff)
    {
        pitchCurveGo = staff.cursorLine.InstantiateAndPrepare(pitchCurveParticles.gameObject);
        pitchCurveParticleSystem = pitchCurveGo.GetComponent<ParticleSystem>();
        pitchCurveTransf = pitchCurveGo.GetComponent<RectTransform>();

        // Sized to maxParticles so that GetParticles can return every live particle.
        emittedParticles = new ParticleSystem.Particle[pitchCurveParticleSystem.maxParticles];

        baseLifetime = pitchCurveParticleSystem.startLifetime;
    }

    public void UpdateVoiceEvaluationState(VoiceEvaluationState veMetaData)
    {
        // Cloning comes first so that quantization and the queued target both use the new data.
        veMetaData.CloneTo(voiceEvaluationState);
        if (enablePitchCurveGraphicalQuantization)
        {
            QuantizePitchCurve();
        }
        // Records the curve object's world x, which UpdateParticles uses as an interpolation key
        // against particle x positions.
        AddCurveXPos(pitchCurveTransf.position.x);
        AddTarget();
    }

    public void ModifyParticleProperties(float playbackSpeed)
    {
        Color newStartColor = pitchCurveParticleSystem.startColor;
        // Last() on these arrays throws if they are empty, so the evaluation state must hold at
        // least one point.
        UpdateParticleColor(ref newStartColor, voiceEvaluationState.latestPitchCurvePointsIntonationError.Last());

        float activity = voiceEvaluationState.latestPitchCurvePointsActivity.Last();
        newStartColor.a = MapActivityToAlpha(activity);

        // Exponential smoothing, e.g. old red 0.51 and new red 0.85 give 0.68.
        pitchCurveParticleSystem.startColor = (1.0f - pColorSmoothCoeff) * newStartColor + pColorSmoothCoeff *
                                              pitchCurveParticleSystem.startColor;

        float newSize = pitchCurveParticleSystem.startSize;
        // Activity is clamped to 0..1, so the size is 0.4..1.0; activity 0.5 gives 0.7.
        newSize = 0.4f + 0.6f * Mathf.Clamp(activity, 0.0f, 1.0f);
        pitchCurveParticleSystem.startSize = newSize;


        // Lifetime shrinks as speed grows, e.g. base 2 at speed 1.16 gives 2 * 0.58 / 1.16 = 1.0;
        // playbackSpeed must be nonzero.
        pitchCurveParticleSystem.startLifetime = baseLifetime * PlaybackSpeedLifetimeReference / playbackSpeed;

        var emission = pitchCurveParticleSystem.emission;

        // Particles this transparent would not be visible, so emission stops.
        if (newStartColor.a < 0.01f)
        {
            emission.rate = new ParticleSystem.MinMaxCurve(0.0f);
        }
        else if (prevCurveYSet)
        {
            // Faster vertical movement emits more, e.g. a move of 5 gives 100 + 100 = 200 at speed
            // 0.47; the bonus caps at 300, reached at a move of 15.
            emission.rate = new ParticleSystem.MinMaxCurve((baseEmissionRate +
                                                            Mathf.Min(
                                                                20 * Mathf.Abs(pitchCurveTransf.localPosition.y - prevCurveY),
                                                                300f)) * playbackSpeed / PlaybackSpeedEmissionRateReference);
        }

        // Stored after the rate is chosen so that the next call measures movement since this one.
        prevCurveY = pitchCurveTransf.localPosition.y;
        prevCurveYSet = true;
    }

    /// <summary>
    /// For each live particle, finds the last buffered x at or left of it (index i), interpolates
    /// midi between points i and i+1, converts that to y using the target recorded at the same
    /// update, and moves and recolours the particle if its y differs.
    /// </summary>
    public void UpdateParticles(Staff staff, bool shouldTheCurveBeUpdating)
    {
        var isParticleSystemPlaying = pitchCurveParticleSystem.isPlaying;

        if (!isParticleSystemPlaying && shouldTheCurveBeUpdating)
        {
            ParticleSystem.EmissionModule emission = pitchCurveParticleSystem.emission;
            emission.enabled = true;
            pitchCurveParticleSystem.Play();
        }

        // Pausing keeps the particles on screen but frozen.
        if (!shouldTheCurveBeUpdating)
        {
            pitchCurveParticleSystem.Pause();
            return;
        }

        //update the intermediary particles
        var nParticles = pitchCurveParticleSystem.GetParticles(emittedParticles);

        int i = -1;
        float lastXPos = 0.0f;
        float lastXPosKey = 0.0f;
        float xxPos = 0.0f;
        float? lastTargetMidi = 0.0f;

        for (int j = 0; j < nParticles; j++)
        {
            i = -1;

            // With no buffered x keys there is nothing to interpolate against; particles are still
            // written back below.
            if (particleSystemXPosBuff.Count == 0)
                break;

            if (particleSystemXPosBuff.Count > 0)
            {
                // Particles left of the oldest buffered x are older than the buffer and keep their
                // position.
                if (particleSystemXPosBuff.Peek() > emittedParticles[j].position.x)
                    continue;
            }

            //update steadily
            Color newStartColor = emittedParticles[j].startColor;

            //clear the particles that exceeded the pitch curve length
            if (emittedParticles[j].position.x > pitchCurveTransf.position.x)
            {
                // Particles past the curve head are hidden by zero alpha.
                newStartColor.a = 0.0f;
                emittedParticles[j].startColor = newStartColor;
                continue;
            }

            // The two enumerators advance together, so lastTargetMidi is the target recorded with
            // lastXPosKey.
            var valueEnumerator = particleSystemXPosBuff.GetEnumerator();
            var sighEnumerator = targetAtUpdates.GetEnumerator();

            while (valueEnumerator.MoveNext())
            {
                xxPos = valueEnumerator.Current;

                if (xxPos > emittedParticles[j].position.x)
                    break;

                lastXPosKey = xxPos;

                sighEnumerator.MoveNext();
                lastTargetMidi = sighEnumerator.Current;

                i++;
            }

            var newPos = emittedParticles[j].position;
            var newLocalPos = pitchCurveTransf.localPosition;

            // Buffer index i is used directly as an index into the midi, error and activity
            // arrays; particles beyond the midi array are skipped.
            if (i < voiceEvaluationState.latestPitchCurvePointsMidi.Length) //bypass uninitialized particles
            {
                // At the last point the same value is used for both ends, so index i + 1 is never
                // read out of range.
                float lastMidi = i == (voiceEvaluationState.latestPitchCurvePointsMidi.Length - 1)
                    ? voiceEvaluationState.latestPitchCurvePointsMidi[i]
                    : voiceEvaluationState.latestPitchCurvePointsMidi[i + 1];
                //interpolate the intermediary position of the pitch curve
                lastXPos = Interpolation.LinearInterpolation(emittedParticles[j].position.x, lastXPosKey, xxPos,
                    voiceEvaluationState.latestPitchCurvePointsMidi[i],
                    lastMidi);
            }
            else
            {
                continue;
            }

            newLocalPos.y = GetScreenYPositionFromMidiNote(staff, lastXPos, lastTargetMidi);
            pitchCurveTransf.localPosition = newLocalPos;

            var newScreenY = pitchCurveTransf.position.y;

            //ISOLATING THE INTERPOLATED POINTS FROM THE REAL-TIME DRAWING
            if (Mathf.Abs(newPos.y - newScreenY) > 0.05f)
            {
                newPos.y = newScreenY;
                emittedParticles[j].position = newPos;

                UpdateParticleColor(ref newStartColor,
                    voiceEvaluationState.latestPitchCurvePointsIntonationError[i]);
                newStartColor.a = MapActivityToAlpha(voiceEvaluationState.latestPitchCurvePointsActivity[i]);

                emittedParticles[j].startColor = newStartColor;
            }
        }

        pitchCurveParticleSystem.SetParticles(emittedParticles, nParticles);

        // The curve head goes to the latest midi at the current target.
        pitchCurvePosition.y =
            GetScreenYPositionFromMidiNote(staff, voiceEvaluationState.latestPitchCurvePointsMidi.Last(),
                voiceEvaluationState.targetMidi);
        pitchCurveTransf.localPosition = pitchCurvePosition;

        pitchCurveParticleSystem.Play();
    }

    public void ToggleQuantizePitchCurve()
    {
        enablePitchCurveGraphicalQuantization = !enablePitchCurveGraphicalQuantization;
    }

    /// <summary>
    /// Returns 0 if the staff has no key signature. Sharps are used for positive fifths, flats
    /// otherwise. Midi within one semitone of the target is magnified. Otherwise a y falling inside
    /// the band of one step around the target y is pushed to the band's edge, so only near-target
    /// midi lands inside it.
    /// </summary>
    private float GetScreenYPositionFromMidiNote(Staff staff, float midi, float? targetMidi)
    {
        var ceilMidi = (int)Math.Ceiling(midi);
        var floorMidi = (int)Math.Floor(midi);

        if (staff.PreviouslySetKeySignatureFifths == null)
            return 0;

        useSharps = (staff.PreviouslySetKeySignatureFifths ?? 0) > 0;
        ceilPitch = Utilities.GetPitchForMidiNote(ceilMidi, useSharps);
        floorPitch = Utilities.GetPitchForMidiNote(floorMidi, useSharps);

        //based on the key signatures figure out wether to use sharps or flats (E# or Fb)

        var screenY = GetScreenYPositionFromMidiNoteForAScale(staff, midi, floorMidi, ceilMidi);

        if (targetMidi != null)
        {
            // The cast truncates a fractional target to a whole midi note.
            var targetScreenY = staff.GetPitchVerticalPosition(Utilities.GetPitchForMidiNote((int) targetMidi, useSharps));
            var minimumTarget = targetScreenY + magnifyThresholdSemitones * staff.VerticalPixelsPerStep;
            var maximumTarget = targetScreenY - magnifyThresholdSemitones * staff.VerticalPixelsPerStep;

            //if the requested interval is in proximity of the target magnify it
            if (Mathf.Abs((float) targetMidi - midi) <= magnifyThresholdSemitones)
            {
                screenY = GetScreenYPositionFromMidiNoteMagnified(targetScreenY, minimumTarget, maximumTarget, staff,
                    midi, (float) targetMidi, floorMidi, ceilMidi);
            }
            else
            {
                //otherwise pull the result back to the proximity of the target to avoid jitter close to target
                if (screenY > targetScreenY && screenY < minimumTarget)
                    screenY = minimumTarget;
                else if (screenY < targetScreenY && screenY > maximumTarget)
                    screenY = maximumTarget;
            }
        }

        return screenY;
    }

    /// <summary>
    /// Works out each neighbour pitch's deviation. Outside the key signature it is -Alter; for a
    /// step among the first |fifths| signature notes it is 0 when the alter matches the key's
    /// direction, else ±1. Seven or more accidentals return 0. Fractional midi is interpolated
    /// linearly, e.g. 60.25 between y 10 and 14 gives 11.
    /// </summary>
    private float GetScreenYPositionFromMidiNoteForAScale(Staff staff, float midi, int floorMidi, int ceilMidi)
    {
        var mulValue = useSharps ? 1 : -1;
        var ceilAlter = -(int)ceilPitch.Alter;
        var floorAlter = -(int)floorPitch.Alter;

        //detect key signature to find out if notes should be collapsed
        var keySignatureNotes = useSharps ? Utilities.KeySignatureSharps : Utilities.KeySignatureFlats;
        var keySignatureTotalCount = Math.Abs(staff.PreviouslySetKeySignatureFifths.Value);
        if (keySignatureTotalCount >= 7)
            return 0;
        for (int keyId = 0; keyId < keySignatureTotalCount; keyId++)
        {
            if (ceilPitch.Step == keySignatureNotes[keyId])
            {
                ceilAlter = (int) ceilPitch.Alter != mulValue ? mulValue : 0;
            }
            if (floorPitch.Step == keySignatureNotes[keyId])
            {
                floorAlter = (int) floorPitch.Alter != mulValue ? mulValue : 0;
            }
        }

        //quantize the vertical position of the midi values based on their note name in staff
        if (ceilMidi == floorMidi)
        {
            return GetQuantizedPositionRelativeToScale(staff, floorPitch, floorAlter, floorMidi, useSharps);
        }

        var ceilMidiScreenY = GetQuantizedPositionRelativeToScale(staff, ceilPitch, ceilAlter, ceilMidi, useSharps);
        var floorMidiScreenY = GetQuantizedPositionRelativeToScale(staff, floorPitch, floorAlter, floorMidi, useSharps);
        //interpolate the screen position of in-between semitone positions
        return floorMidiScreenY + (midi - floorMidi) * (ceilMidiScreenY - floorMidiScreenY);
    }

    /// <summary>
    /// A nonzero deviation places the note halfway between its own y and the y of midi - deviation,
    /// e.g. 20 and 24 give 22.
    /// </summary>
    private float GetQuantizedPositionRelativeToScale(Staff staff, MusicXMLUtils.Structure.Pitch quantizationPitch, int deviation, int midi,
        bool useSharps)
    {
        var screenY = staff.GetPitchVerticalPosition(quantizationPitch);

        if (deviation != 0)
        {
            float semitoneDownScreenY =
                staff.GetPitchVerticalPosition(Utilities.GetPitchForMidiNote(midi - deviation, useSharps));
            screenY = 0.5f * (screenY + semitoneDownScreenY);
        }

        return screenY;
    }

    private void AddCurveXPos(float x)
    {
        // The oldest entries are dropped first, so at most 10 remain and the newest is last.
        while (particleSystemXPosBuff.Count >= frameBufferLen)
        {
            particleSystemXPosBuff.Dequeue();
        }
        particleSystemXPosBuff.Enqueue(x);
    }

    private void AddTarget()
    {
        //add size guard from XPosBuffer
        while (targetAtUpdates.Count >= frameBufferLen)
        {
            targetAtUpdates.Dequeue();
        }
        targetAtUpdates.Enqueue(voiceEvaluationState.targetMidi);
    }


    //magnify screenposition
    private float GetScreenYPositionFromMidiNoteMagnified(float closeToTargetScreenY, float minimumTarget,
        float maximumTarget, Staff staff, float midi, float targetMidi, int floorMidi, int ceilMidi)
    {
        // Passes floorMidi, ceilMidi and two y values: at or above the target, the target y and
        // target y plus one step; below it, target y minus one step and the target y.
        var orderedScreenYs = new float[2];

        if (midi >= targetMidi)
        {
            orderedScreenYs[0] = minimumTarget;
            orderedScreenYs[1] = closeToTargetScreenY;
        }
        else
        {
            orderedScreenYs[0] = closeToTargetScreenY;
            orderedScreenYs[1] = maximumTarget;
        }

        return Interpolation.LinearInterpolation(midi, floorMidi, ceilMidi, orderedScreenYs[1],
            orderedScreenYs[0]);
    }

    //private functions
    private void UpdateParticleColor(ref Color col, float pitchError)
    {
        // The error is clamped to 0..1 and then rescaled so 0.3 maps to 0 and 1 to 1; e.g. 0.65
        // gives 0.5, then red 0.68 and green 0.515. Blue and alpha are untouched.
        this.pitchError = Mathf.Clamp( pitchError, 0.0f, 1.0f );
        this.pitchError = Mathf.Clamp((this.pitchError - tinyError) / (1.0f - tinyError), 0.0f, 1.0f);
        col.r = 0.85f * this.pitchError + 0.51f * (1.0f - this.pitchError);
        col.g = 0.25f * this.pitchError + 0.78f * (1.0f - this.pitchError);
    }

    private float MapActivityToAlpha(float activity)
    {
        return Mathf.Clamp(activity, 0.0f, 1.0f);
    }

    private void QuantizePitchCurve()
    {
        // Works in place on the local copy, before the x and target are queued.
        var len = voiceEvaluationState.latestPitchCurvePointsMidi.Length;
        for (int i = 0; i < len; i++)
        {
            voiceEvaluationState.latestPitchCurvePointsMidi[i] =
                (float)NormalizedSigmoidMap(voiceEvaluationState.latestPitchCurvePointsMidi[i], SigmoidCropAbs);
        }
    }

    /// <summary>
    /// Keeps the integer part and reshapes the fraction with a sigmoid normalised so 0 maps to 0
    /// and 1 to 1. With abs 6, 60.25 becomes about 60.045 and 60.5 stays 60.5.
    /// </summary>
    private double NormalizedSigmoidMap(double d, double abs)
    {
        var s1 = Sigmoid(-abs);
        var s2 = Sigmoid(abs);
        var floor = Math.Floor(d);
        var sigm = Sigmoid((d - floor - 0.5) * 2.0 * abs);

        return floor + (sigm - s1) / (s2 - s1);
    }

    private double Sigmoid(double d)
    {
        return 1.0 / (1.0 + Math.Exp(-d));
    }
}
