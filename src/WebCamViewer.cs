/*
 * Drives the size, outline, watermark position, mirroring and rotation of a webcam video display
 * made of generated meshes. Each size or watermark setter stores its value and then rebuilds
 * everything from the stored viewer size, texture size and watermark position. The rebuild either
 * tweens all parts together in one DOTween sequence or, with an animation time of 0 or less,
 * applies them at once. Mirroring has its own tween, and rotation is set directly on the video
 * renderer. A ReactiveProperty reports readiness as an observable, set true in Awake.
 */
using UnityEngine;
using UniRx;
using DG.Tweening;

public class WebCamViewer : MonoBehaviour
{
    private const float DefaultAnimationTime = 0.25f;
    private const float WebCamViewerCornerRadius = 0.2f;
    /// <summary>
    /// Added to both width and height of the outline mesh, and also kept clear at the edge when
    /// placing the watermark.
    /// </summary>
    private const float WebCamViewerOutlineMargin = 0.2f;

    /// <summary>
    /// This observable emits when the web camera is ready (opening playing, permissions, etc.)
    /// </summary>
    public IObservable<bool> IsWebCamReady => isWebCamReady;
    public bool IsMirrored => isMirrored;
    public Vector2 ViewerSize => viewerSize;

    //___________________________Private & inspector variables___________________________________________________________

    readonly ReactiveProperty<bool> isWebCamReady = new ReactiveProperty<bool>(false);

    [Header("Components")]
    [SerializeField] WebCamViewerMeshGenerator videoMeshGenerator = null;
    [SerializeField] MeshRenderer videoRenderer = null;
    [SerializeField] WebCamViewerMeshGenerator outlineMeshGenerator = null;
    [SerializeField] GameObject privarenWatermarkGameObject = null;

    Vector2 textureSize; 
    Vector2 viewerSize = Vector2.zero;   
    /// <summary>
    /// Each axis runs from -1 to 1 and is scaled by the largest offset that keeps the watermark
    /// inside the viewer.
    /// </summary>
    Vector2 watermarkNormalizedLocalPosition = Vector2.zero; // normalized watermark local position (ex: (1,-1) = bottom right)
    bool isMirrored = false;
    int textureRotation = 0;
    bool textureVerticallyMirrored = false;

    /// <summary>
    /// Kept so a new resize can kill an unfinished one; otherwise two sequences would drive the
    /// same meshes at once.
    /// </summary>
    Tween sizingAnimation = null;   
    Tween mirroringAnimation = null;

    //___________________________Monobehaviours functions________________________________________________________________

    void Awake() {
        isWebCamReady.Value = true;
    }

    //___________________________Public functions________________________________________________________________________
    
    public void SetViewerSize(Vector2 size, float animationTime = DefaultAnimationTime) {
        viewerSize = size;
        SetupWebCamViewer(viewerSize, textureSize, watermarkNormalizedLocalPosition, animationTime);
    }

    public void SetWatermarkNormalizedLocalPosition(Vector2 position, float animationTime = DefaultAnimationTime) {
        watermarkNormalizedLocalPosition = position;
        SetupWebCamViewer(viewerSize, textureSize, watermarkNormalizedLocalPosition, animationTime);
    }

    /// <summary>
    /// A scale of -1 on X flips the video horizontally. The previous mirror tween is killed first,
    /// so quick toggles do not fight.
    /// </summary>
    public void SetIsMirrored(bool mirror, float animationTimer = DefaultAnimationTime) {
        if(mirroringAnimation != null)
            mirroringAnimation.Kill();
        mirroringAnimation = null;

        isMirrored = mirror;
        if(animationTimer > 0f)
            mirroringAnimation = videoMeshGenerator.transform.DOScaleX(mirror ? -1 : 1, animationTimer);
        else
            videoMeshGenerator.transform.SetLocalScaleX(mirror ? -1 : 1);
    }

    //___________________________Private functions_______________________________________________________________________

    void SetupWebCamViewer(Vector2 viewerSize, Vector2 textureSize, Vector2 watermarkNormalizedLocalPosition, float animationTimer = DefaultAnimationTime) {
        if(sizingAnimation != null)
            sizingAnimation.Kill();
        sizingAnimation = null;

        // With no animation the sequence stays null, which tells each step below to apply its
        // value immediately.
        var sequence = animationTimer > 0f ? DOTween.Sequence() : null;

        SetupWebCamViewerVideoMesh(viewerSize, textureSize, sequence, animationTimer);
        SetupWebCamViewerOutlineMesh(viewerSize, textureSize, sequence, animationTimer);
        // The watermark step reads the stored normalized position field, not a passed-in value.
        SetupWebCamViewerWatermarkPosition(viewerSize, sequence, animationTimer);

        this.sizingAnimation = sequence;
        if (sequence != null) sequence.Play();
    }

    void SetupWebCamViewerVideoMesh(Vector2 viewerSize, Vector2 textureSize, Sequence sequence, float animationTimer = DefaultAnimationTime) {
        if(videoMeshGenerator == null)
            return;

        if(animationTimer > 0f && sequence != null) {
            // Tweens the size from the generator's current size to the target, rebuilding the mesh
            // with each in-between size.
            var videoMeshGeneratorAnimation = DOTween.To(
                () => videoMeshGenerator.Size,
                size => videoMeshGenerator.SetUpMesh(size, textureSize, WebCamViewerCornerRadius),
                viewerSize,
                animationTimer);
            // Inserting at time 0 makes the video, outline and watermark tweens all run in
            // parallel.
            sequence.Insert(0, videoMeshGeneratorAnimation);
        } else {
            videoMeshGenerator.SetUpMesh(viewerSize, textureSize, WebCamViewerCornerRadius);
        }
    }

    void SetupWebCamViewerOutlineMesh(Vector2 viewerSize, Vector2 textureSize, Sequence sequence, float animationTimer = DefaultAnimationTime) {
        if(outlineMeshGenerator == null)
            return;

        // For example, a viewer of (4, 3) gives an outline of (4.2, 3.2).
        var viewerOutlineSize = new Vector2(viewerSize.x + WebCamViewerOutlineMargin, viewerSize.y + WebCamViewerOutlineMargin);
        if(animationTimer > 0f && sequence != null) {
            var outlineMeshGeneratorAnimation = DOTween.To(
                () => outlineMeshGenerator.Size,
                size => outlineMeshGenerator.SetUpMesh(size, textureSize, WebCamViewerCornerRadius),
                viewerOutlineSize,
                animationTimer);
            sequence.Insert(0, outlineMeshGeneratorAnimation);
        } else {
            outlineMeshGenerator.SetUpMesh(viewerOutlineSize, textureSize, WebCamViewerCornerRadius);
        }
    }

    void SetupWebCamViewerWatermarkPosition(Vector2 viewerSize, Sequence sequence, float animationTimer = DefaultAnimationTime) {
        if(privarenWatermarkGameObject == null)
            return;

        var privarenWatermarkGameObjectWidth = privarenWatermarkGameObject.transform.localScale.x;
        var privarenWatermarkGameObjectHeight = privarenWatermarkGameObject.transform.localScale.y;

        // The watermark's local scale is used as its size. For example, a viewer width of 4 and a
        // watermark width of 1 give (4 - 1 - 0.2) / 2 = 1.4, so a normalized x of 1 places it at
        // 1.4, -1 at -1.4 and 0 in the center.
        var maxXOffset = (viewerSize.x - privarenWatermarkGameObjectWidth - WebCamViewerOutlineMargin) / 2;
        var maxYOffset = (viewerSize.y - privarenWatermarkGameObjectHeight - WebCamViewerOutlineMargin) / 2;
        var watermarkXPosition = watermarkNormalizedLocalPosition.x * maxXOffset;
        var watermarkYPosition = watermarkNormalizedLocalPosition.y * maxYOffset;

        if(animationTimer > 0f && sequence != null) {
            var watermarkXPositionAnimation = privarenWatermarkGameObject.transform.DOLocalMoveX(watermarkXPosition, animationTimer, false);
            sequence.Insert(0, watermarkXPositionAnimation);
            var watermarkYPositionAnimation = privarenWatermarkGameObject.transform.DOLocalMoveY(watermarkYPosition, animationTimer, false);
            sequence.Insert(0, watermarkYPositionAnimation);
        } else {
            privarenWatermarkGameObject.transform.SetLocalPositionX(watermarkXPosition);
            privarenWatermarkGameObject.transform.SetLocalPositionY(watermarkYPosition);
        }
    }

    void SetupVideoRendererRotation(int textureRotation, bool textureVerticallyMirrored) {
        // The rotation is negated to undo the texture's rotation, and a vertically mirrored
        // texture adds 180. For example, a rotation of 90 that is also mirrored gives a Z of 90.
        var videoRotationValue = -textureRotation;
        if (textureVerticallyMirrored)
            videoRotationValue += 180;

        var currentVideoMeshLocalRotation = videoRenderer.transform.localRotation.eulerAngles;
        // Only Z is replaced, so any X and Y rotation on the renderer is kept.
        currentVideoMeshLocalRotation.z = videoRotationValue;

        videoRenderer.transform.localRotation = Quaternion.Euler(currentVideoMeshLocalRotation);
    }

    /// <summary>
    /// Changing the texture size rebuilds the meshes, since the generators take it as input with
    /// the viewer size.
    /// </summary>
    void SetTextureSize(Vector2 size, float animationTimer = DefaultAnimationTime) {
        this.textureSize = size;
        SetupWebCamViewer(viewerSize, textureSize, watermarkNormalizedLocalPosition, animationTimer);
    }

    void SetTextureRotation(int rotationAngle) {
        this.textureRotation = rotationAngle;
        SetupVideoRendererRotation(textureRotation, textureVerticallyMirrored);
    }

    /// <summary>
    /// Rotation and vertical mirroring together make up one Z angle, so each setter recomputes it
    /// from both stored values.
    /// </summary>
    void SetTextureVerticalyMirrored(bool verticallyMirrored) {
        this.textureVerticallyMirrored = verticallyMirrored;
        SetupVideoRendererRotation(textureRotation, textureVerticallyMirrored);
    }
}
