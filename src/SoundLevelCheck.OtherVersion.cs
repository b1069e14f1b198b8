/*
 * Shows a gray check mark that turns green once the player's instrument is heard after the last
 * reset, then scales the green mark every frame with the input level. Update reads the level from
 * playerAudioLevelRef. The first time lastTimeReallyHeardSomething is later than statusChangeTime,
 * it switches the marks, plays the grow animation and tells the assigned troubleshoot menu that
 * the problem is resolved. From then on CheckMarkWiggle runs each frame and picks electric or
 * acoustic scaling by instrumentType. resetCheckMark restores the gray state and is the only place
 * instrumentType is set.
 */
using UnityEngine;

public class SoundLevelCheck : MonoBehaviour
{
	public PlayerAudioLevel playerAudioLevelRef;
    public TroubleshootClippingMenu clippingMenu;
    public TroubleshootInputMenu troubleshootMenu;
	public GameObject CheckMark;
    public GameObject PlayNoteOrChordLabel;
	public GameObject GrayCheckMark;
	public GameObject GreenCheckMark;
	public GameObject BackgroundCircle;
    public Animation checkMarkAnimations;

    private InstrumentType instrumentType;

    /// <summary>
    /// Minimum real time in seconds between two scale steps, and also the window in which a heard
    /// sound counts as being played right now.
    /// </summary>
    const float wiggleUpdateInterval = 0.01f;
    /// <summary>
    /// Step used while shrinking right after playing stops, eight times the normal 0.0025 step.
    /// </summary>
    const float quickShrinkDelta = -0.02f;
    /// <summary>
    /// Cap on the mark's scale; reaching it starts the VolumeCheckMarkWiggle animation.
    /// </summary>
    const float maxWiggleValue = 1.7f;
    
    const string volumeCheckMarkWiggleBG = "VolumeCheckMarkWiggleBG";
    const string volumeCheckMarkGrow = "VolumeCheckMarkGrow";
    const string volumeCheckMarkWiggleAcoustic = "VolumeCheckMarkWiggleAcoustic";
    const string volumeCheckMarkWiggle = "VolumeCheckMarkWiggle";

    enum WiggleType
    {
        Grow,
        Shrink,
    };

    WiggleType wiggleDirection = WiggleType.Grow;
    bool soundLevelOK;
    bool playedSomething;
    bool shouldShrinkFast;
    bool firstWiggle;
    bool maxWiggle;
    float playerLevel;
    float checkMarkScale;
    float statusChangeTime;
    float lastWiggleTime;
    float wiggle = 1f;
    float newWiggle;
    float wiggleSizeDelta;
    
    /// <summary>
    /// Bounds for the electric idle bounce: the mark grows by 0.0025 per step until it passes 1.1,
    /// then shrinks until it drops below 1.
    /// </summary>
    float[] wiggleLimits = new float[] { 1f, 1.1f };

    void Start()
    {
       statusChangeTime = Time.realtimeSinceStartup;
    }

    void Update()
    {
        playerLevel = playerAudioLevelRef.playerAudioLevel;
        CheckMarkAudioReaction();

        // Only a sound heard after statusChangeTime counts, so a sound from before the last reset
        // cannot pass the check.
        if (playerAudioLevelRef.lastTimeReallyHeardSomething > (statusChangeTime) && !soundLevelOK)
        {
            SoundLevelThresholdReached();
        }

        if (soundLevelOK)
        {
            // The idle background wiggle is stopped so the green mark's own animations can take
            // over.
            if (checkMarkAnimations.IsPlaying(volumeCheckMarkWiggleBG))
            {
                checkMarkAnimations.Stop();
            } 
            CheckMarkWiggle(GreenCheckMark);
        }
        else if (!checkMarkAnimations.isPlaying)
        {
            // While waiting for sound, the background wiggle restarts whenever no animation is
            // playing, so it loops.
            checkMarkAnimations.Play(volumeCheckMarkWiggleBG);
        }
    }

    void SoundLevelThresholdReached()
    {
        soundLevelOK = true;
        PlayNoteOrChordLabel.SetActive(false);
        GreenCheckMark.SetActive(true);
        GrayCheckMark.SetActive(false);
        checkMarkAnimations.Play(volumeCheckMarkGrow);
        BackgroundCircle.SetActive(false);
        // Makes the next CheckMarkWiggle start at scale 1.4 and shrink, following the grow
        // animation.
        firstWiggle = true;

        // Only one menu is told; troubleshootMenu wins when both are set.
        if (troubleshootMenu != null)
        {
            troubleshootMenu.ProblemResolved();
        }
        else if (clippingMenu != null)
        {
            clippingMenu.ProblemResolved();
        }
    }

    void CheckMarkAudioReaction()
    {
        if (soundLevelOK)
        {
            // A level of 2 gives 0.6; the electric wiggle adds this per step while the player is
            // playing, and the acoustic wiggle scales from it directly.
            checkMarkScale = 0.3f * playerLevel;
        }
    }


    void CheckMarkWiggle(GameObject targetMark)
    {
        if (firstWiggle)
        {
            wiggle = 1.4f;
            wiggleDirection = WiggleType.Shrink;
            firstWiggle = false;
        }
        // Reset on every call because the block below may negate or replace it.
        wiggleSizeDelta = .0025f;

        // A step runs at most once per frame, and only when more than 0.01 s of real time has
        // passed since the last step.
        if ((Time.realtimeSinceStartup - lastWiggleTime) > wiggleUpdateInterval)
        {
            if (wiggleDirection == WiggleType.Shrink)
            {
                if (shouldShrinkFast)
                {
                    wiggleSizeDelta = quickShrinkDelta;
                }
                else
                {
                    wiggleSizeDelta = -wiggleSizeDelta;
                }
            }

            // The first step after the sound stops sets shouldShrinkFast, so the shrink uses -0.02
            // per step instead of -0.0025.
            if (Time.realtimeSinceStartup - playerAudioLevelRef.lastTimeReallyHeardSomething < wiggleUpdateInterval)
            {
                playedSomething = true;
            }
            else if (playedSomething)
            {
                playedSomething = false;
                shouldShrinkFast = true;
            }

            switch (instrumentType)
            {
                case InstrumentType.Electric:
                    ElectricWiggle();
                    break;
                default:
                    AcousticWiggle();
                    break;
            }

            // The big wiggle animation starts only if nothing is playing or the acoustic animation
            // is running. maxWiggle records that it started, so it is stopped once the scale falls
            // back.
            if (newWiggle > maxWiggleValue)
            {
                newWiggle = maxWiggleValue;
                if (!checkMarkAnimations.isPlaying || checkMarkAnimations.IsPlaying(volumeCheckMarkWiggleAcoustic))
                {
                    checkMarkAnimations.Play(volumeCheckMarkWiggle);
                    maxWiggle = true;
                }
            }
            else if(newWiggle <= maxWiggleValue && maxWiggle)
            {
                checkMarkAnimations.Stop();
                maxWiggle = false;
            }
            
            RectTransformUtils.SetScaleX(targetMark.GetComponent<RectTransform>(), newWiggle);
            RectTransformUtils.SetScaleY(targetMark.GetComponent<RectTransform>(), newWiggle);
            lastWiggleTime = Time.realtimeSinceStartup;
            // Keeps this scale as the base for the next electric step.
            wiggle = newWiggle;

        }
    }

    private void ElectricWiggle()
    {
        // While the player is playing, each step grows by checkMarkScale, for example 1.0 + 0.6 =
        // 1.6. Otherwise it moves by the delta set in CheckMarkWiggle.
        newWiggle = playedSomething ? (wiggle + checkMarkScale) : (wiggle + wiggleSizeDelta);

        // Playing or dropping below 1 turns the bounce upward and ends the fast shrink. Passing
        // 1.1 while silent turns it downward.
        if ((newWiggle < wiggleLimits[0]) || playedSomething)
        {
            wiggleDirection = WiggleType.Grow;

            if (shouldShrinkFast)
            {
                shouldShrinkFast = false;
            }
        }
        else if ((newWiggle > wiggleLimits[1]) && !playedSomething)
        {
            wiggleDirection = WiggleType.Shrink;
        }
    }

    private void AcousticWiggle()
    {
        if (!checkMarkAnimations.isPlaying)
        {
            checkMarkAnimations.Play(volumeCheckMarkWiggleAcoustic);
        }

        // The scale follows the level directly, not by adding up steps. A level of 0.5 gives
        // checkMarkScale 0.15 and a scale of 1.75, which the caller clamps to 1.7.
        newWiggle = 1f + 5f * checkMarkScale; 
    }

    /// <summary>
    /// Moving statusChangeTime to now means only sounds heard from here on can pass the check
    /// again.
    /// </summary>
    public void resetCheckMark()
    {
        if (troubleshootMenu != null)
        {
            instrumentType = troubleshootMenu.instrumentType;
        }
        else if (clippingMenu != null)
        {
            instrumentType = clippingMenu.instrumentType;
        }

        PlayNoteOrChordLabel.gameObject.SetActive(true);
        statusChangeTime = Time.realtimeSinceStartup;
        soundLevelOK = false;
        GrayCheckMark.SetActive(true);
        GreenCheckMark.SetActive(false);
        BackgroundCircle.SetActive(true);
    }
}
