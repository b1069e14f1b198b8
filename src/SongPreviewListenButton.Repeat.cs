/*
 * Preview button that shows a play or pause icon and a progress border fill. Callers set IsPlaying
 * and Progress from outside.
 */
using UnityEngine;
using UnityEngine.UI;

public class SongPreviewListenButton : MonoBehaviour
{
    [SerializeField] private Image playIcon = null;
    [SerializeField] private Image pauseIcon = null;
    [SerializeField] private Image progressBorderImage = null;

    private bool isSongPlaying;

    public bool IsPlaying
    {
        get
        {
            return isSongPlaying;
        }
        set
        {
            // Guards against updating after the object is gone.
            if (gameObject != null)
            {
                SetPlayState(value);
            }
        }
    }

    public float Progress
    {
        get
        {
            return progressBorderImage.fillAmount;
        }
        set
        {
            if (gameObject != null)
            {
                // Image.fillAmount is clamped to 0–1 by Unity.
                progressBorderImage.fillAmount = value;
            }
        }
    }

    private void SetPlayState(bool isPlaying)
    {
        // Keeps the flag and the two icons in step.
        isSongPlaying = isPlaying;
        pauseIcon.gameObject.SetActive(isPlaying);
        playIcon.gameObject.SetActive(!isPlaying);
    }

    private void Start()
    {
        // Starts in the stopped state, showing the play icon.
        SetPlayState(false);
    }
}
