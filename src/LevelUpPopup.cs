/*
 * Popup that animates a level display from an old level to a new one, then sends the user either
 * to a certificate request page or straight to a callback. Show creates the singleton instance and
 * calls ShowInstance. ShowInstance stores the new level, the path and the callback for the button
 * handlers, resets the display to the old level and restarts the coroutine. The coroutine waits
 * one second, sets the new level and plays a sound once the animation ends. The Okay button and
 * the back button each end by handing on the stored callback or invoking it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LevelUpPopup : AnimatedMenuPage<LevelUpPopup>
{
    public AccumulatingLevelDisplayController LevelController;
    public EvaluationMenuSounds Sounds;
    public Text OkayButtonText;
    public Text PathText;

    private Action callback;
    private NativeAudioClip levelUpSound;
    
    private int newLevel;
    private string syllabusPath;
    
    protected override void Awake()
    {
        base.Awake();
        // The sound is loaded and played when the component wakes, and it is disposed in
        // OnDestroy.
        levelUpSound = AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.SES_Highscore);
        levelUpSound.Play(1f, false, false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Disposable.SafeDispose(ref levelUpSound);
    }
    
    public static void Show(int oldLevel, int newLevel, string syllabusPath = null, Action callback = null)
    {
        CreateInstance();
        Instance.ShowInstance(oldLevel, newLevel, syllabusPath, callback);
    }
    
    private void ShowInstance(int oldLevel, int newLevel, string syllabusPath, Action callback)
    {        
        Open();

        this.newLevel = newLevel;
        this.syllabusPath = syllabusPath;
        this.callback = callback;
        
        PathText.text = StringFormatter.GetCategoryName(syllabusPath);
        // This label matches the branch in OkayButtonClicked: a certificate is offered only when
        // newLevel is above 1.
        OkayButtonText.text = newLevel > 1 ? "Make my certificate" : "Okay";

        LevelController.Reset(oldLevel);

        // A second Show on the same instance stops the earlier animation before starting a new
        // one.
        StopAllCoroutines();
        StartCoroutine(LevelUpCoroutine());
        
        ProfileManager.Instance.NotifyProfileChanges();
    }

    public override void OnBackPressed()
    {
        base.OnBackPressed();
        // Any running level animation stops. The callback still fires, so the caller's flow
        // continues.
        StopAllCoroutines();
        
        // Do not save the new level status since the back button is interpreted as 'not taking stuff you earned'
        ProfileManager.Instance.ReloadProfile();
        
        if (callback != null)
        {
            callback();
        }
    }
    
    private IEnumerator LevelUpCoroutine()
    {
        Sounds.PlayEndSound();
        
        // The display keeps showing the old level for one second before it starts animating toward
        // the new one.
        yield return new WaitForSeconds(1f);
        LevelController.Level = newLevel;
        
        // Polls once per frame until the display stops animating, so the level sound plays only at
        // the end of the animation.
        while (LevelController.Animating)
        {
            yield return null;
        }
        
        Sounds.PlayLevelSound(EvaluationMenuSounds.SkillGroup.Privaren);
    }
    
    public void OkayButtonClicked()
    {
        StopAllCoroutines();
        Close();
        
        // If newLevel = 1 then the user has not yet achieved the level
        if (newLevel > 1)
        {
            // The certificate is requested for the level before the new one, so reaching level 3
            // requests a level 2 certificate. The callback passes on to that page instead of being
            // invoked here.
            RequestCertificateMenuPage.Show("levelup", ProfileManager.CurrentInstrument, syllabusPath, newLevel - 1, callback);
        }
        else if (callback != null)
        {
            callback();
        }
    }
}
