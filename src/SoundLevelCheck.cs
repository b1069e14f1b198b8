/*
 * Shows a check mark that turns from gray to green once player audio is heard after the latest
 * reset, then makes the green mark pulse with the input level. Update polls PlayerAudioLevel every
 * frame. Before the check passes, a background wiggle animation loops. After it passes,
 * CheckMarkWiggle scales and rotates the green mark, and its per-instrument helpers compute
 * newWiggle from the shared wiggle, direction and scale fields. resetCheckMark arms a new check
 * and takes the instrument type from whichever menu is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using InstrumentType = TroubleshootInstrumentType;

public class SoundLevelCheck : MonoBehaviour
{
    private PlayerAudioLevel playerAudioLevel;

    private float playerLevel;

    public TroubleshootClippingMenu clippingMenu;

	public TroubleshootInputMenu troubleshootMenu;

    public GameObject CheckMark;

    public GameObject PlayNoteOrChordLabel;

    public GameObject GrayCheckMark;

    public GameObject GreenCheckMark;

    public GameObject BackgroundCircle;

    /// <summary>
    /// Lower and upper scale bounds the electric wiggle bounces between while no sound arrives.
    /// </summary>
    private float[] wiggleLimits = new float[2] { 1f, 1.1f };

    private float wiggle = 1f;

    /// <summary>
    /// Set to 0.3 times the player level, and only after the check has passed.
    /// </summary>
    private float checkMarkScale;

    /// <summary>
    /// Start of the current check; only audio heard after this moment can pass it.
    /// </summary>
    private float statusChangeTime;

    private bool soundLevelOK;

    private bool playedSomething;

    /// <summary>
    /// Set when sound stops after being heard, so shrink steps use quickShrinkDelta; cleared when
    /// the electric wiggle grows again.
    /// </summary>
    private bool shouldShrinkFast;

    private bool firstWiggle;

    private InstrumentType instrumentType;

    private float lastWiggleTime;

    private const float wiggleUpdateInterval = 0.01f;

    private float newWiggle;

    private float wiggleSizeDelta;

    private WiggleDirection wiggleDirection;

    private const float quickShrinkDelta = -0.02f;

    public Animation checkMarkAnimations;

    private const string volumeCheckMarkWiggleBG = "VolumeCheckMarkWiggleBG";

    private const string volumeCheckMarkGrow = "VolumeCheckMarkGrow";

    private const string volumeCheckMarkWiggleAcoustic = "VolumeCheckMarkWiggleAcoustic";

    private const string volumeCheckMarkWiggle = "VolumeCheckMarkWiggle";

    private bool maxWiggle;

    private const float maxWiggleValue = 1.7f;

	[Inject]
	public void Initialize(PlayerAudioLevel injectPlayerAudioLevel)
	{
		playerAudioLevel = injectPlayerAudioLevel;
	}

    // Start is called before the first frame update
    private void Start()
    {
        statusChangeTime = Time.realtimeSinceStartup;
    }

    // Update is called once per frame
    private void Update()
    {
        playerLevel = playerAudioLevel.playerAudioLevel;

        CheckMarkAudioReaction();

        // Audio heard before Start or before the latest resetCheckMark is older than
        // statusChangeTime and so is ignored.
        if (playerAudioLevel.LastTimeReallyHeardSomething > statusChangeTime && !soundLevelOK)
        {
            SoundLevelThresholdReached();
        }

        if (soundLevelOK)
        {
            if (checkMarkAnimations.IsPlaying(volumeCheckMarkWiggleBG))
            {
                checkMarkAnimations.Stop();
            }

            CheckMarkWiggle(GreenCheckMark);

            return;
        }
        else if (!checkMarkAnimations.isPlaying)
        {
            checkMarkAnimations.Play(volumeCheckMarkWiggleBG);
        }
    }

    private void SoundLevelThresholdReached()
    {
        soundLevelOK = true;

        PlayNoteOrChordLabel.SetActive(false);
        //set the check mark to green
        GreenCheckMark.SetActive(true);
        GrayCheckMark.SetActive(false);
        
        checkMarkAnimations.Play(volumeCheckMarkGrow);

        BackgroundCircle.SetActive(false);

        firstWiggle = true;

		// Only one menu is notified; the input menu wins when both are assigned.
		if (troubleshootMenu != null)
		{
			troubleshootMenu.ProblemResolved();
		}
		else if (clippingMenu != null)
		{
			clippingMenu.ProblemResolved();
		}
    }

    private void CheckMarkAudioReaction()
    {
        if (!soundLevelOK)
        {
            return;
        }

        // Example: a level of 0.5 gives 0.15, which the electric wiggle adds each step while sound
        // continues.
        checkMarkScale = 0.3f * playerLevel;
    }

    private void CheckMarkWiggle(GameObject check)
    {
        // The first step after passing starts the mark enlarged at 1.4 and shrinking, so it
        // settles back toward the limits.
        if (firstWiggle)
        {
            wiggle = 1.4f;
            wiggleDirection = WiggleDirection.Shrink;
            firstWiggle = false;
        }

        wiggleSizeDelta = 0.0025f;

        // At most one step per 10 ms of real time.
        if (Time.realtimeSinceStartup - lastWiggleTime > wiggleUpdateInterval)
        {
            if (wiggleDirection == WiggleDirection.Shrink)
            {
                wiggleSizeDelta = shouldShrinkFast ? quickShrinkDelta : -wiggleSizeDelta;
            }

            // Sound counts as current only if heard within the last 10 ms; the first step after it
            // stops switches on fast shrinking.
            if (Time.realtimeSinceStartup - playerAudioLevel.LastTimeReallyHeardSomething < wiggleUpdateInterval)
            {
                playedSomething = true;
            }
            else if (playedSomething)
            {
                playedSomething = false;
                shouldShrinkFast = true;
            }

            // Any type other than Electric takes the acoustic path.
            switch (instrumentType)
            {
                case InstrumentType.Electric:
                    ElectricWiggle();
                    break;
                case InstrumentType.Acoustic:
                default:
                    AcousticWiggle();
                    break;
            }

            //instead of using sin or cos we will use an animation for the bigger wiggle
            if (newWiggle > maxWiggleValue)
            {
                // Caps the scale at 1.7 and leaves the larger motion to the VolumeCheckMarkWiggle
                // clip, started only when nothing plays or the acoustic clip is playing.
                newWiggle = maxWiggleValue;

                if (!checkMarkAnimations.isPlaying || checkMarkAnimations.IsPlaying(volumeCheckMarkWiggleAcoustic))
                {
                    checkMarkAnimations.Play(volumeCheckMarkWiggle);

                    maxWiggle = true;
                }
            }
            else if (newWiggle <= maxWiggleValue && maxWiggle)
            {
                // Stop halts every clip, including the acoustic one, which AcousticWiggle restarts
                // on the next step.
                checkMarkAnimations.Stop();

                maxWiggle = false;
            }

            MathExtended.ScaleRectTransform(check.GetComponent<RectTransform>(), newWiggle);
            MathExtended.RotateRectTransform(check.GetComponent<RectTransform>(), newWiggle);
            lastWiggleTime = Time.realtimeSinceStartup;
            wiggle = newWiggle;
        }
    }

    private void ElectricWiggle()
    {
        // Example: at wiggle 1.05 with no sound, growing gives 1.0525 and a normal shrink gives
        // 1.0475.
        newWiggle = playedSomething ? (wiggle + checkMarkScale) : (wiggle + wiggleSizeDelta);

        // Sound keeps the direction at Grow; without it the scale bounces around 1.0 and 1.1.
        if (newWiggle < wiggleLimits[0] || playedSomething)
        {
            wiggleDirection = WiggleDirection.Grow;

            if (shouldShrinkFast)
            {
                shouldShrinkFast = false;
            }
        }
        else if (newWiggle > wiggleLimits[1] && !playedSomething)
        {
            wiggleDirection = WiggleDirection.Shrink;
        }
    }

    private void AcousticWiggle()
    {
        if (!checkMarkAnimations.isPlaying)
        {
            checkMarkAnimations.Play(volumeCheckMarkWiggleAcoustic);
        }

        // Example: level 0.4 gives checkMarkScale 0.12 and a scale of 1.6; level 0.5 gives 1.75,
        // which the caller caps to 1.7.
        newWiggle = 1f + (5f * checkMarkScale);
    }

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

        // Restarting the window means sounds heard so far do not count toward the new check.
        statusChangeTime = Time.realtimeSinceStartup;

        soundLevelOK = false;

        GrayCheckMark.SetActive(true);
        GreenCheckMark.SetActive(false);
        BackgroundCircle.SetActive(true);

    }

    private enum WiggleDirection
    {
        Grow,
        Shrink
    }
}
