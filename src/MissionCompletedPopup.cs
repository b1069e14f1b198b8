/*
 * Shows a mission-completed popup with a sound sequence and hands control back through an optional
 * callback. Show creates the page instance, then ShowInstance restarts the sound coroutine, opens
 * the page and stores the callback. Either the back button or the okay button stops any pending
 * sounds and then invokes that callback. A clip is loaded and played in Awake and disposed in
 * OnDestroy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MissionCompletedPopup : AnimatedMenuPage<MissionCompletedPopup> {
    public EvaluationMenuSounds Sounds;
    public Text OkayButtonText;
    public Text Headline;

    [SerializeField]
    private GameObject instrumentIcon;

    private NativeAudioClip levelUpSound;

    protected override void Awake() {
        base.Awake();
        levelUpSound = AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.SES_Highscore);
        // This clip plays when the component awakes, not from ShowInstance.
        levelUpSound.Play(PrivarenSettings.SoundEffectVolume, false, false);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        Disposable.SafeDispose(ref levelUpSound);
    }

    public static void Show(Instrument instrument, System.Action callback = null) {
        CreateInstance();
        Instance.ShowInstance(instrument, callback);
    }

    private System.Action callback;

    private void ShowInstance(Instrument instrument, System.Action callback) {
        // Only Guitar is accepted, and any other instrument throws before sounds start or the page
        // opens.
        if (instrument != Instrument.Guitar) {
            throw new System.NotImplementedException("No instrument icon handling specified for " + instrument);
        }

        // Stopping earlier coroutines first keeps a repeated Show from overlapping two sound
        // sequences.
        StopAllCoroutines();
        StartCoroutine(SoundEffectsCoroutine());
        Open();
        this.callback = callback;
    }

    public override void OnBackPressed() {
        base.OnBackPressed();
        // If the page is dismissed during the one-second wait, this cancels the level sound that
        // has not yet played.
        StopAllCoroutines();

        if (callback != null) {
            callback();
        }
    }

    /// <summary>
    /// Plays the end sound, then plays the level sound one second later.
    /// </summary>
    private IEnumerator SoundEffectsCoroutine() {
        Sounds.PlayEndSound();
        yield return new WaitForSeconds(1.0f);
        Sounds.PlayLevelSound(EvaluationMenuSounds.SkillGroup.Privaren);
    }

    public void OkayButtonClicked() {
        StopAllCoroutines();
        Close();

        if (callback != null) {
            callback();
        }
    }
}
