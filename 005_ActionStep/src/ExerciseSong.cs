using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// The song being played as an exercise: a component made by the container or the DSP side. The
/// start hands the first one two values (v1, v2) that it keeps. The ProjectContext gives it, and
/// only it, the writer side of the user's input type: while this song needs the microphone it can
/// push MICROPHONE there, which then wins over MIDI for as long as some input is active.
/// </summary>
public class ExerciseSong : MonoBehaviour
{
    public float v1;
    public float v2;

    private IObserver<UserInputType> userInputTypeOverride;

    [Inject]
    public void Construct(IObserver<UserInputType> userInputTypeOverride)
    {
        this.userInputTypeOverride = userInputTypeOverride;
    }
}
