/*
 * Drives a background made of LineWave objects, a particle system and a gradient material, and
 * pauses, resumes or recolors them in response to static gameplay and menu events. Awake
 * subscribes five handlers and OnDestroy removes the same five. Start adds one SequencedUpdater
 * and gives it to every LineWave, so enabling or disabling that one component pauses or resumes
 * all of them together. For the Voice instrument, Start also hides the line waves, shows the
 * gradient and retunes the particles. Practice-mode changes tween two gradient colors over one
 * second.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;

public class LineWaveSetup : MonoBehaviour
{
    [SerializeField]
    private LineWave[] lineWaves;

    private SequencedUpdater sequencerUpdater;

    public ParticleSystem ParticleSystem;

    [SerializeField]
    private MeshRenderer backgroundGradient;

    private readonly float colorFadeDuration = 1f;
    
    void Awake()
    {
        // A restart is routed to the resume handler, so pressing restart sets the background
        // playing again.
        PauseMenuPage.OnRestart_Pressed += HandleMiniGameResume;
        MainGameplayController.OnPlayStatusChanged += HandlePlaybackStatusChange;
        MainGameplayController.OnPracticeModeEnabled += HandlePracticeModeEnabled;
        MiniGameMain.OnResume_Pressed += HandleMiniGameResume;
        MiniGameMain.OnShow_PauseMenu += HandleMiniGamePause;
    }

    private void OnDestroy()
    {
        PauseMenuPage.OnRestart_Pressed -= HandleMiniGameResume;
        MainGameplayController.OnPlayStatusChanged -= HandlePlaybackStatusChange;
        MiniGameMain.OnResume_Pressed -= HandleMiniGameResume;
        MiniGameMain.OnShow_PauseMenu -= HandleMiniGamePause;
        MainGameplayController.OnPracticeModeEnabled -= HandlePracticeModeEnabled;
    }

    /// <summary>
    /// Handlers that reach HandlePlaybackStatusChange depend on sequencerUpdater, which is only
    /// assigned here.
    /// </summary>
    void Start()
    {
        SetupSequencedUpdate();

        if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            SetVoiceBackgroundEffectParameters();
        }
    }

    private void HandleMiniGamePause()
    {
        HandlePlaybackStatusChange(PlaybackState.Paused);
    }

    private void HandleMiniGameResume()
    {
        HandlePlaybackStatusChange(PlaybackState.Playing);
    }

    private void HandlePlaybackStatusChange(PlaybackState newState)
    {
        // Both pause states stop the updater and particles; every other state, including Playing,
        // restarts them.
        if (newState == PlaybackState.Paused || newState == PlaybackState.PausedPermanently)
        {
            sequencerUpdater.enabled = false;
            ParticleSystem.Pause();
        }
        else
        {
            sequencerUpdater.enabled = true;
            ParticleSystem.Play();           
        }
    }    

    private void HandlePracticeModeEnabled(bool enabled)
    {
        if (enabled)
        {
            // Each tween reads the current shader color as its start value and writes each step
            // back through SetColor, so a toggle mid-fade continues from the color already
            // reached.
            DOTween.To(() => backgroundGradient.material.GetColor("_BaseColor"), (c) => backgroundGradient.material.SetColor("_BaseColor", c), ActiveUserSettings.PracticeModeBackgroundBright, colorFadeDuration);
            DOTween.To(() => backgroundGradient.material.GetColor("_ColorOnChannel"), (c) => backgroundGradient.material.SetColor("_ColorOnChannel", c), ActiveUserSettings.PracticeModeBackgroundDark, colorFadeDuration);
        }
        else
        {
            DOTween.To(() => backgroundGradient.material.GetColor("_BaseColor"), (c) => backgroundGradient.material.SetColor("_BaseColor", c), ActiveUserSettings.PerformModeBackgroundBright, colorFadeDuration);
            DOTween.To(() => backgroundGradient.material.GetColor("_ColorOnChannel"), (c) => backgroundGradient.material.SetColor("_ColorOnChannel", c), ActiveUserSettings.PerformModeBackgroundDark, colorFadeDuration);
        }
    }

    private void SetupSequencedUpdate()
    {
        // A new component is added on each call, and this single updater is shared by every wave
        // in lineWaves.
        sequencerUpdater = gameObject.AddComponent<SequencedUpdater>();

        foreach (var lineWave in lineWaves)
        {
            lineWave.SetUpdater(sequencerUpdater);
        }
    }

    private void SetupRareUpdate(float minTimeBetweenUpdates)
    {
        foreach (var lineWave in lineWaves)
        {
            // Unlike the shared updater, each wave gets its own RareUpdater, all with the same
            // minimum interval.
            var rareUpdater = gameObject.AddComponent<RareUpdater>();
            rareUpdater.MinimumTimeBetweenUpdates = minTimeBetweenUpdates;
            lineWave.SetUpdater(rareUpdater);
        }
    }

    /// <summary>
    /// Set the parameters so that only the voice background gradient will be active and the particle system speed will be suitable.
    /// </summary>
    private void SetVoiceBackgroundEffectParameters()
    {
        //Disable the gradients that will not be used
        for (int i = 0; i < lineWaves.Length; i++)
        {
            // Every line wave is hidden, so in Voice mode the gradient is the only background left
            // active.
            lineWaves[i].gameObject.SetActive(false);
        }
        backgroundGradient.gameObject.SetActive(true);

        //Set particle system params here
        ParticleSystem.transform.SetPosZ(2f);

        // The emission, shape and main modules are handed back as locals; assigning their
        // properties still changes the particle system.
        var emission = ParticleSystem.emission;
        emission.rateOverTime = 18f;

        var particleShape = ParticleSystem.shape;
        Vector3 shapeBox = particleShape.box;
        // Keeps the box's x and y and sets only its depth to 20.
        shapeBox = new Vector3(shapeBox.x, shapeBox.y, 20.0f);
        particleShape.box = shapeBox;

        var particleMain = ParticleSystem.main;
        particleMain.startSize = .72f;

        Color tempColorPartcSyst = new Color(1, 1, 1, .1647f);//#FFFFFF2A
        particleMain.startColor = tempColorPartcSyst; 
    }
}
