using Drasaren.WelEvaluator;
using UnityEngine;

/// <summary>
/// The point the singer's voice pulls the break-out paddle to. The sung pitch is placed on the
/// play area's height, the lowest note of the level's range at the bottom edge and the highest at
/// the top (positions run from -height/2 to +height/2 around the centre); Force is how strongly
/// the voice is heard (0 when silent). Without a sung note the point stays where it was.
/// </summary>
public class BreakOutVoiceMagnet : MonoBehaviour, VoiceExerciseRunner.IClient
{
    private const float ActivityThreshold = 0.7f;

    private VoiceExerciseRunner exerciseRunner;
    private float playAreaHeight;
    private int lowestNote;
    private int highestNote;
    private float position;

    public float Force { get; private set; }

    public void Initialize(float playAreaHeight, WelEvaluator wel)
    {
        this.playAreaHeight = playAreaHeight;
        Disposable.SafeAssign(ref exerciseRunner, new VoiceExerciseRunner(wel, this));
    }

    public void DeInitialize()
    {
        Disposable.SafeDispose(ref exerciseRunner);
        Force = 0f;
    }

    public void SetNoteRange(int lowestNote, int highestNote)
    {
        this.lowestNote = lowestNote;
        this.highestNote = highestNote;
    }

    public float GetPosition()
    {
        return position;
    }

    private void OnDestroy()
    {
        DeInitialize();
    }

    public void HandleVoiceEvaluationUpdate(VoiceEvaluationState state)
    {
        if (state.IsInvalid() || state.ActivityLevel <= ActivityThreshold)
        {
            Force = 0f;
            return;
        }
        Force = state.ActivityLevel;
        float span = Mathf.Max(1, highestNote - lowestNote);
        float fraction = Mathf.Clamp01((state.AccurateMidiValue - lowestNote) / span);
        position = (fraction - 0.5f) * playAreaHeight;
        transform.localPosition = new Vector3(transform.localPosition.x, position, transform.localPosition.z);
    }

    public void HandleEventEvaluated(EventSuccessAndTiming eventSuccessAndTiming)
    {
    }
}
