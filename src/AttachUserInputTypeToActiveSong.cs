/*
 * Derives the current user input type as an observable stream. MIDI wins over a running audio
 * input, and gameplay can force Audio through GameplayOverride, but only while some user input is
 * available. Results are deduplicated and pushed into a BehaviorSubject that starts at None, so
 * each new subscriber gets the latest type at once.
 */
using UniRx;

public class AttachUserInputTypeToActiveSong : UserInputTypeProvider {
    public AttachUserInputTypeToActiveSong (AttachToActiveSong attachToActiveSong) {
        var manualUserInput = new BehaviorSubject<UserInputType> (UserInputType.None);
        var gameplayOverride = new BehaviorSubject<UserInputType> (UserInputType.None);

        AudioEngine.EnsureInstance ();
        var userInput = Observable.CombineLatest (
                            attachToActiveSong.MidiEnabled,
                            AudioEngine.Instance.InputState.Select (inputState => inputState.Running),
                            (midiEnabled, audioEnabled) =>
        {
            if (midiEnabled)
                return UserInputType.Midi;

            if (audioEnabled)
                return UserInputType.Audio;

            return UserInputType.None;
        }
                        );
        var inputType = userInput.CombineLatest (gameplayOverride, (user, gameplay) =>
        {
            // Example: MIDI enabled with an Audio override gives Audio, no MIDI and no running
            // audio gives None whatever the override, and a None or Midi override leaves the
            // user's type unchanged.
            if (user == UserInputType.None) return UserInputType.None;
            if (gameplay == UserInputType.Audio) return gameplay;
            return user;
        }).DistinctUntilChanged ();

        inputType.Subscribe (manualUserInput);
        InputType = manualUserInput;
        GameplayOverride = gameplayOverride;
    }

    public IObservable<UserInputType> InputType { get; private set; }
    public IObserver<UserInputType> GameplayOverride { get; private set; }
}
