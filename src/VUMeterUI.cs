/*
 * Segmented level meter that clones a hidden prototype Image into evenly spaced segments across
 * the parent's width and colors them by Value. Setting Value only flags a redraw. Update builds
 * the segments on the first frame and rebuilds them whenever numberOfSegments changes. It recolors
 * at most once per frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class VUMeterUI : MonoBehaviour
{
    public Image segmentProto;

    public Color inactiveColor;

    public Color normalColor;

    public Color warningColor;

    /// <summary>
    /// Color of the middle band. Unlike the other colors, it is fixed in code rather than set in
    /// the inspector.
    /// </summary>
    private readonly Color yellowColor = new Color(226f / 255f, 194f / 255f, 61f / 255f, 1f);

    /// <summary>
    /// Fractions of the meter at which the yellow band and the warning band begin.
    /// </summary>
    private float yellowThreshold = 0.6f;

    private float warningThreshold = 0.9f;

    private float meterValue;

    private bool needsUpdate;

    [Range(1f, 50f)]
    public int numberOfSegments = 9;

    [Range(0f, 50f)]
    public float spacing = 6f;

    private Image[] segments;

    public float Value
    {
        get
        {
            return meterValue;
        }
        set
        {
            meterValue = value;
            needsUpdate = true;
        }
    }

    private void Awake()
    {
        // The prototype is hidden so that only its clones are visible.
        if (segmentProto.gameObject.activeSelf)
        {
            segmentProto.gameObject.SetActive(value: false);
        }
    }

    private void Update()
    {
        if (segments == null)
        {
            CreateSegments();
        }
        else if (segments.Length != numberOfSegments)
        {
            // The old segments are destroyed before a new array of the new length is built.
            DeleteSegments();
            CreateSegments();
        }
        if (needsUpdate)
        {
            UpdateColors();
            needsUpdate = false;
        }
    }

    private void DeleteSegments()
    {
        foreach (Image image in segments)
        {
            UnityEngine.Object.Destroy(image.gameObject);
        }
    }

    private void CreateSegments()
    {
        // Example: width 100, 9 segments and spacing 6 give 48 of gaps, so each segment is (100 -
        // 48) / 9 ≈ 5.78 wide. Segments sit at x = 0, 11.78, 23.56 and so on.
        float totalSpacing = spacing * (float)(numberOfSegments - 1);
        // The width is read only when segments are built, so a later resize of the parent does not
        // lay them out again.
        float width = segmentProto.transform.parent.GetComponent<RectTransform>().rect.width;
        float segmentWidth = (width - totalSpacing) / (float)numberOfSegments;
        float positionX = 0f;
        segments = new Image[numberOfSegments];
        for (int i = 0; i < numberOfSegments; i++)
        {
            positionX += ((i != 0) ? (segmentWidth + spacing) : 0f);
            Image image = segmentProto.transform.parent.InstantiateAndPrepare<Image>(segmentProto, true);
            RectTransform rectTransform = image.transform as RectTransform;
            rectTransform.SetWidth(segmentWidth);
            TransformExtentions.SetAnchoredPositionX(rectTransform, positionX);
            image.color = inactiveColor;
            segments[i] = image;
        }
    }

    private void UpdateColors()
    {
        // Example with 9 segments: yellowStartIndex is round(5.4) - 1 = 4 and warningStartIndex is
        // round(8.1) - 1 = 7. Value 0.7 gives round(6.3) - 1 = 5, so indexes 0 to 3 are normal and
        // 4 to 5 are yellow. Value 0 lights none; Value 1 lights all, with 7 and 8 in the warning
        // color.
        int lastLitIndex = Mathf.RoundToInt(meterValue * (float)numberOfSegments) - 1;
        int yellowStartIndex = Mathf.RoundToInt(yellowThreshold * (float)numberOfSegments) - 1;
        int warningStartIndex = Mathf.RoundToInt(warningThreshold * (float)numberOfSegments) - 1;
        for (int i = 0; i < numberOfSegments; i++)
        {
            if (i <= lastLitIndex)
            {
                if (i < yellowStartIndex)
                {
                    segments[i].color = normalColor;
                }
                else if (i >= yellowStartIndex && i < warningStartIndex)
                {
                    segments[i].color = yellowColor;
                }
                else
                {
                    segments[i].color = warningColor;
                }
            }
            else
            {
                segments[i].color = inactiveColor;
            }
        }
    }
}
