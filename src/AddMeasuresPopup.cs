/*
 * Animates a pull-to-add-measure hint by swapping which of two elements is shown: the add button
 * while pulling, the release text once past the release point, each change a 0.3-second DOTween
 * scale. The popup is parked just right of the last measure.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AddMeasuresPopup : MonoBehaviour
{
    [SerializeField]
    private Button addMeasureButton;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private Text releaseToAddText;

    private Func<float> getMusicScoreTabWidthInPixelsMethod;

    public void Awake()
    {
        descriptionText.text = "Pull to add measure";
        releaseToAddText.text = "Release to add measure";
        // Starts the release text at zero scale so only the pull elements show at first.
        releaseToAddText.transform.localScale = Vector3.zero;
    }

    public void ShowPullToAddElements()
    {
        addMeasureButton.transform.DOScale(1, .3f);
        releaseToAddText.transform.DOScale(0, .3f);
    }

    public void ShowReleaseToAddElements()
    {
        addMeasureButton.transform.DOScale(0, .3f);
        releaseToAddText.transform.DOScale(1, .3f);
    }

    public void MoveToAfterLastMeasure(float lastMeasureRightEdge)
    {
        ShowPullToAddElements();

        // Places the popup 50 units past the measure edge in local space; an edge at 400 puts it
        // at 450.
        gameObject.transform.localPosition = new Vector3(lastMeasureRightEdge + 50, 0, 0);
    }
}
