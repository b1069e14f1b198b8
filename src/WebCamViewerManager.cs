/*
 * Shows, hides and resizes a webcam viewer placed under the 3D camera rotator during main
 * gameplay. Start picks the windowed layout whose aspect ratio is closest to the screen's, inserts
 * a fullscreen layout into the shared static list, and restores any layout chosen earlier. Show
 * creates the viewer off to one side, waits for its webcam to report ready, then slides it to its
 * resting position and switches the camera mode. Dismiss slides it off the other side and destroys
 * it. The animationInProgress flag blocks a second show or dismiss until the current one finishes,
 * and the reactive properties publish on-screen, visible and transparent-fret state.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

public class WebCamViewerManager : MonoBehaviour
{
    /// <summary>
    /// Depth used while recording, and the plane used to clamp windowed sizes.
    /// DarkForegroundVisible swaps it for the overlay depth when the dark foreground is on.
    /// </summary>
    private const float RecordingLocalZPosition = 34.7f;

    private const float OverlayLocalZPosition = 24f;

    /// <summary>
    /// Windowed viewers may fill at most 95% of the area available at the recording depth, on each
    /// axis.
    /// </summary>
    private const float ViewerMaxSizePercentage = 0.95f;

    [Header("Elements")]
    [SerializeField]
    private MGP3DCameraRotator cameraRotator;

    [SerializeField]
    private GameObject darkMainGameplayModeForeground;

    [Header("Prefabs")]
    [SerializeField]
    private WebCamViewer webCamViewerPrefab;

    /// <summary>
    /// Height is fixed at 17.1 and width is scaled by the screen aspect ratio, so this viewer
    /// matches the screen's shape. It is never clamped to world coordinates.
    /// </summary>
    private static readonly WebCamViewerConfiguration ConfigurationFullscreen = new WebCamViewerConfiguration
    {
        Name = "Fullscreen",
        LimitToWorldCoordinates = false,
        UseTransparentFrets = true,
        StartingLocalPosition = new Vector2(60f, 0f),
        MainLocalPosition = Vector2.zero,
        EndingLocalPosition = new Vector2(-60f, 0f),
        ViewerSizeCalculator = () => new Vector2(17.1f * Screen.width / Screen.height, 17.1f),
        WatermarkNormalizedLocalPosition = new Vector2(1f, 0f)
    };

    private static readonly WebCamViewerConfiguration Configuration4By3 = new WebCamViewerConfiguration
    {
        Name = "Windowed 4/3",
        LimitToWorldCoordinates = true,
        UseTransparentFrets = false,
        StartingLocalPosition = new Vector2(60f, 3f),
        MainLocalPosition = new Vector2(0f, 3f),
        EndingLocalPosition = new Vector2(-60f, 3f),
        ViewerSizeCalculator = () => new Vector2(13.333333f, 10f),
        WatermarkNormalizedLocalPosition = new Vector2(1f, -1f)
    };

    private static readonly WebCamViewerConfiguration Configuration16By9 = new WebCamViewerConfiguration
    {
        Name = "Windowed 16/9",
        LimitToWorldCoordinates = true,
        UseTransparentFrets = false,
        StartingLocalPosition = new Vector2(60f, 3f),
        MainLocalPosition = new Vector2(0f, 3f),
        EndingLocalPosition = new Vector2(-60f, 3f),
        ViewerSizeCalculator = () => new Vector2(17.777779f, 10f),
        WatermarkNormalizedLocalPosition = new Vector2(1f, -1f)
    };

    private static readonly WebCamViewerConfiguration Configuration21By9 = new WebCamViewerConfiguration
    {
        Name = "Windowed 21/9",
        LimitToWorldCoordinates = true,
        UseTransparentFrets = false,
        StartingLocalPosition = new Vector2(60f, 3f),
        MainLocalPosition = new Vector2(0f, 3f),
        EndingLocalPosition = new Vector2(-60f, 3f),
        ViewerSizeCalculator = () => new Vector2(23.333334f, 10f),
        WatermarkNormalizedLocalPosition = new Vector2(1f, -1f)
    };

    /// <summary>
    /// Shared by every instance and changed by SetupFullscreenConfiguration. Its order sets the
    /// cycle that ToggleAspectRatio follows.
    /// </summary>
    private static readonly System.Collections.Generic.List<WebCamViewerConfiguration> AvailableConfigurations = new System.Collections.Generic.List<WebCamViewerConfiguration>
    {
        Configuration4By3,
        Configuration16By9,
        Configuration21By9
    };

    /// <summary>
    /// Static, so the layout and mirroring choices outlive this component and are picked up by
    /// later instances.
    /// </summary>
    private static WebCamViewerConfiguration? preferredConfiguration;

    private static bool preferredMirroring;

    private readonly ReactiveProperty<bool> isWebCamViewerOnScreen = new ReactiveProperty<bool>(false);

    private readonly ReactiveProperty<bool> isWebCamViewerVisible = new ReactiveProperty<bool>(false);

    private readonly ReactiveProperty<bool> usesTransparentFrets = new ReactiveProperty<bool>(false);

    private WebCamViewerConfiguration currentConfiguration = Configuration4By3;

    private WebCamViewer visibleWebCamViewer;

    private IDisposable webCamSubscription;

    /// <summary>
    /// Set while a show or dismiss is running. Both entry points return early while it is true.
    /// </summary>
    private bool animationInProgress;

    public ReadOnlyReactiveProperty<bool> IsWebCamViewerOnScreen
    {
        get; private set;
    }

    public ReadOnlyReactiveProperty<bool> IsWebCamViewerVisible
    {
        get; private set;
    }

    public ReadOnlyReactiveProperty<bool> UsesTransparentFrets
    {
        get; private set;
    }

    public bool DarkForegroundVisible
    {
        get { return darkMainGameplayModeForeground.activeSelf; }
        set
        {
            darkMainGameplayModeForeground.SetActive(value);
            if (visibleWebCamViewer != null)
            {
                FretboardDepthline.SetNewPosition(visibleWebCamViewer.transform, value ? OverlayLocalZPosition : RecordingLocalZPosition);
            }
        }
    }

    public bool IsWebCamMirrored
    {
        get { return visibleWebCamViewer != null && visibleWebCamViewer.IsMirrored; }
    }

    public float WebCamAspectRatio
    {
        // Needs a viewer on screen, because visibleWebCamViewer is read without a null check.
        get { return visibleWebCamViewer.ViewerSize.x / visibleWebCamViewer.ViewerSize.y; }
    }

    public string CurrentWebCamMode
    {
        // Null while the viewer is hidden by SetWebCamViewerVisibility or has been dismissed.
        get { return IsWebCamViewerVisible.Value ? currentConfiguration.Name : null; }
    }

    private void Awake()
    {
        IsWebCamViewerOnScreen = new ReadOnlyReactiveProperty<bool>(isWebCamViewerOnScreen);
        IsWebCamViewerVisible = new ReadOnlyReactiveProperty<bool>(isWebCamViewerVisible);
        UsesTransparentFrets = new ReadOnlyReactiveProperty<bool>(usesTransparentFrets);
    }

    private void Start()
    {
        // On a later Start the list already holds Fullscreen, whose ratio equals the screen's, so
        // Fullscreen is chosen and the insert is skipped.
        WebCamViewerConfiguration closestConfiguration = GetClosestConfiguration();
        SetupFullscreenConfiguration(closestConfiguration);

        // Only the first Start sets the preference. After that, the choice stored by
        // ToggleAspectRatio or an earlier Start wins.
        if (!preferredConfiguration.HasValue)
        {
            preferredConfiguration = closestConfiguration;
        }

        currentConfiguration = preferredConfiguration.Value;
    }

    public void ToggleWebCamViewerInMainGameplay(bool animated, float animationTime, Action callback)
    {
        if (isWebCamViewerOnScreen.Value)
        {
            DismissWebCamViewerInMainGameplay(animated, animationTime, callback);
        }
        else
        {
            ShowWebCamViewerInMainGameplay(animated, animationTime, callback);
        }
    }

    public void ShowWebCamViewerInMainGameplay(bool animated, float animationTime, Action callback)
    {
        // Returns without invoking the callback if busy, already showing, or missing the rotator
        // or prefab.
        if (animationInProgress || visibleWebCamViewer != null || cameraRotator == null || webCamViewerPrefab == null)
        {
            return;
        }

        WebCamViewer webCamViewer = InstantiateExtensions.InstantiateAndPrepare<WebCamViewer>(cameraRotator.gameObject.transform, webCamViewerPrefab, true, (DiContainer)null);
        // Assigning a Vector2 sets the local z to 0.
        webCamViewer.transform.localPosition = currentConfiguration.StartingLocalPosition;
        webCamViewer.transform.localRotation = Quaternion.identity;
        webCamViewer.SetIsMirrored(preferredMirroring);
        visibleWebCamViewer = webCamViewer;
        animationInProgress = true;

        // These flags flip at once, before the webcam is ready and before the slide.
        isWebCamViewerOnScreen.Value = true;
        isWebCamViewerVisible.Value = true;

        // Movement, camera mode, size and watermark wait for the first true from IsWebCamReady.
        // OnWebCamShown disposes the subscription so the block runs once.
        webCamSubscription = webCamViewer.IsWebCamReady.WhereTrue().Subscribe(_ =>
        {
            if (animated)
            {
                Sequence sequence = DOTween.Sequence();
                sequence.Insert(0f, webCamViewer.transform.DOLocalMoveX(currentConfiguration.MainLocalPosition.x, animationTime));
                sequence.Insert(0f, webCamViewer.transform.DOLocalMoveY(currentConfiguration.MainLocalPosition.y, animationTime));
                sequence.OnComplete(() => OnWebCamShown(callback));
                sequence.Play();
            }
            else
            {
                webCamViewer.transform.localPosition = currentConfiguration.MainLocalPosition;
                OnWebCamShown(callback);
            }

            cameraRotator.SetCameraMode(MGP3DCameraRotator.CameraMode.RecordingWithWebcam, animated, animationTime);

            Vector2 realSize = CalculateViewerSizeForConfiguration(currentConfiguration);
            webCamViewer.SetViewerSize(realSize);
            webCamViewer.SetWatermarkNormalizedLocalPosition(currentConfiguration.WatermarkNormalizedLocalPosition);

            usesTransparentFrets.Value = currentConfiguration.UseTransparentFrets;
        });
    }

    private void OnWebCamShown(Action callback)
    {
        // Clearing the subscription and the flag here is what lets Dismiss or a new Show proceed.
        webCamSubscription.Dispose();
        webCamSubscription = null;
        animationInProgress = false;

        if (callback != null)
        {
            callback();
        }
    }

    public void DismissWebCamViewerInMainGameplay(bool animated, float animationTime, Action callback)
    {
        if (animationInProgress || cameraRotator == null || visibleWebCamViewer == null)
        {
            return;
        }

        animationInProgress = true;
        // visibleWebCamViewer is cleared at once, so the visibility, mirroring and aspect toggles
        // ignore the departing viewer. The local copy keeps it for the completion step.
        WebCamViewer vwcViewer = visibleWebCamViewer;
        visibleWebCamViewer = null;

        if (animated)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Insert(0f, vwcViewer.transform.DOLocalMoveX(currentConfiguration.EndingLocalPosition.x, animationTime));
            sequence.Insert(0f, vwcViewer.transform.DOLocalMoveY(currentConfiguration.EndingLocalPosition.y, animationTime));
            sequence.OnComplete(() => OnWebCamHidden(vwcViewer, callback));
            sequence.Play();
        }
        else
        {
            vwcViewer.transform.localPosition = currentConfiguration.EndingLocalPosition;
            OnWebCamHidden(vwcViewer, callback);
        }

        cameraRotator.SetCameraMode(MGP3DCameraRotator.CameraMode.Default, animated, animationTime);
    }

    private void OnWebCamHidden(WebCamViewer vwcViewer, Action callback)
    {
        // The on-screen and visible flags turn false only after the slide ends, just before the
        // viewer object is destroyed.
        animationInProgress = false;

        isWebCamViewerOnScreen.Value = false;
        isWebCamViewerVisible.Value = false;

        Destroy(vwcViewer.gameObject);

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Hides the viewer without dismissing it, so IsWebCamViewerOnScreen stays true.
    /// </summary>
    public void SetWebCamViewerVisibility(bool visible)
    {
        if (visibleWebCamViewer == null)
        {
            return;
        }

        visibleWebCamViewer.gameObject.SetActive(visible);
        isWebCamViewerVisible.Value = visible;
    }

    public void ToggleAspectRatio()
    {
        if (visibleWebCamViewer == null)
        {
            return;
        }

        // Cycles by Name. With Fullscreen inserted after 16/9, repeated calls go 4/3, 16/9,
        // Fullscreen, 21/9, then back to 4/3. A name not in the list restarts at 4/3.
        int index = AvailableConfigurations.FindIndex(item => currentConfiguration.Name.Equals(item.Name));
        if (index < 0)
        {
            currentConfiguration = Configuration4By3;
        }
        else
        {
            index = (index + 1) % AvailableConfigurations.Count;
            currentConfiguration = AvailableConfigurations[index];
        }

        // Stored statically, so the next Show, in this or a new instance, starts with this layout.
        preferredConfiguration = currentConfiguration;

        float duration = 0.25f;

        Vector2 realSize = CalculateViewerSizeForConfiguration(currentConfiguration);

        // Size, watermark and position all tween over the same 0.25 s.
        visibleWebCamViewer.SetViewerSize(realSize, duration);
        visibleWebCamViewer.SetWatermarkNormalizedLocalPosition(currentConfiguration.WatermarkNormalizedLocalPosition, duration);
        visibleWebCamViewer.transform.DOLocalMoveX(currentConfiguration.MainLocalPosition.x, duration);
        visibleWebCamViewer.transform.DOLocalMoveY(currentConfiguration.MainLocalPosition.y, duration);

        usesTransparentFrets.Value = currentConfiguration.UseTransparentFrets;
    }

    private WebCamViewerConfiguration GetClosestConfiguration()
    {
        // With 1920x1080 the screen ratio is 1.778. Candidate ratios 1.333, 1.778 and 2.333 give
        // differences of 0.444, 0 and 0.556, so 16/9 wins. Ties keep the earlier entry because the
        // comparison is strict.
        float screenAspectRatio = (float)Screen.width / Screen.height;

        float minimumRatioDifference = float.MaxValue;

        WebCamViewerConfiguration closestConfiguration = Configuration4By3;

        for (int i = 0; i < AvailableConfigurations.Count; i++)
        {
            Vector2 size = AvailableConfigurations[i].ViewerSizeCalculator();
            float configurationAspectRatio = size.x / size.y;
            float ratioDifference = Mathf.Abs(screenAspectRatio - configurationAspectRatio);
            if (ratioDifference < minimumRatioDifference)
            {
                minimumRatioDifference = ratioDifference;
                closestConfiguration = AvailableConfigurations[i];
            }
        }

        return closestConfiguration;
    }

    private Vector2 CalculateViewerSizeForConfiguration(WebCamViewerConfiguration configuration)
    {
        Vector2 realSize = configuration.ViewerSizeCalculator();

        if (!configuration.LimitToWorldCoordinates)
        {
            return realSize;
        }

        // Each axis is clamped separately, so the aspect ratio can change. For example, 17.78x10
        // against an available 16x12 gives min(15.2, 17.78) = 15.2 by min(11.4, 10) = 10.
        Vector2 availableSize = cameraRotator.CalculateAvailableSizeAtZPlane(RecordingLocalZPosition);
        realSize.x = Mathf.Min(availableSize.x * ViewerMaxSizePercentage, realSize.x);
        realSize.y = Mathf.Min(availableSize.y * ViewerMaxSizePercentage, realSize.y);

        return realSize;
    }

    /// <summary>
    /// The new state is also stored statically and applied by the next Show.
    /// </summary>
    public void ToggleMirroring()
    {
        if (visibleWebCamViewer == null)
        {
            return;
        }

        bool mirrored = !visibleWebCamViewer.IsMirrored;
        visibleWebCamViewer.SetIsMirrored(mirrored);
        preferredMirroring = mirrored;
    }

    /// <summary>
    /// Inserts Fullscreen right after the fallback layout. It returns early if Fullscreen is
    /// already listed or the fallback name is not found, so repeated calls add it only once.
    /// </summary>
    private static void SetupFullscreenConfiguration(WebCamViewerConfiguration fallbackConfiguration)
    {
        int fullscreenConfigurationIndex = AvailableConfigurations.FindIndex(item => ConfigurationFullscreen.Name.Equals(item.Name));
        if (fullscreenConfigurationIndex >= 0)
        {
            return;
        }

        int fallbackConfigurationIndex = AvailableConfigurations.FindIndex(item => fallbackConfiguration.Name.Equals(item.Name));
        if (fallbackConfigurationIndex < 0)
        {
            return;
        }

        AvailableConfigurations.Insert(fallbackConfigurationIndex + 1, ConfigurationFullscreen);
    }

    /// <summary>
    /// One layout: start, resting and end positions under the rotator, a size function, whether
    /// that size is clamped, whether frets turn transparent, and a normalized watermark position.
    /// </summary>
    private struct WebCamViewerConfiguration
    {
        public string Name;

        public bool LimitToWorldCoordinates;

        public bool UseTransparentFrets;

        public Vector2 StartingLocalPosition;

        public Vector2 MainLocalPosition;

        public Vector2 EndingLocalPosition;

        /// <summary>
        /// Called each time a size is needed, so Fullscreen follows the current screen size.
        /// </summary>
        public Func<Vector2> ViewerSizeCalculator;

        public Vector2 WatermarkNormalizedLocalPosition;
    }
}
