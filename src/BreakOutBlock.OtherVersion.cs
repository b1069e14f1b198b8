using DG.Tweening;
using UnityEngine;

/// <summary>
/// BreakOut Block, follow BreakOutBlocks.
/// A block does not do logic about eliminating classes, but is still aware of it's color.
/// </summary>
public class BreakOutBlock : MonoBehaviour
{
    private const float AnimationTime = 0.8f;
    private const float AnimationDestroyTime = 0.3f;
    
    public Color BlockColor;
    
    [SerializeField]
    private RectTransform rectTransform;
    [SerializeField]
    private Collider2D gemCollider;
    [SerializeField]
    private UnityEngine.UI.Image image;
    
    private float blockSize;
    private float? blockScale;

    public RectTransform RectTransform => rectTransform;

    private void Awake()
    {
        // Read before any scaling, so SetSize can compute a scale from the unscaled width. For
        // example, 100 / 200 = 0.5.
        blockSize = rectTransform.rect.width;
    }

    private void OnDisable()
    {
        // Remembers the grid scale so that OnEnable can restore it. OnEnable does nothing until
        // the block has been disabled once.
        blockScale = rectTransform.localScale.x;
        image.DOFade(0, AnimationDestroyTime);
        rectTransform.DOScale(Vector3.one, AnimationDestroyTime);
    }

    private void OnEnable()
    {
        if (!blockScale.HasValue) return;
        
        image.DOFade(1, AnimationDestroyTime);
        rectTransform.DOScale(blockScale.Value, AnimationDestroyTime);
    }

    /// <summary>
    /// Scaled down to fit well in playgrid, blocks are created at max size
    /// </summary>
    public void SetSize(float width)
    {
        gemCollider.enabled = true;

        float scale = width / blockSize;
        rectTransform.DOScale(scale, AnimationTime);
        image.DOFade(1f, AnimationTime);
    }

    /// <summary>
    /// Positioning relative to playarea
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        gameObject.GetComponent<RectTransform>().localPosition = position;
    }

    /// <summary>
    /// Hit by ball, play the scale down and fade out effect
    /// </summary>
    public void HitAnimation()
    {
        // Disabled first so the ball cannot hit the block again during the 0.3 s shrink.
        gemCollider.enabled = false;
        rectTransform.DOScale(0, AnimationDestroyTime);
        image.DOFade(0, AnimationDestroyTime).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }
}
