/*
 * A carousel indicator button holding its Index; SetCurrent switches it between a highlighted
 * current look and a clickable normal look.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarouselDot : Button
{
    public int Index
    {
        get;
        set;
    }

    ButtonAnimator buttonAnimator;

    protected override void Awake()
    {
        base.Awake();

        buttonAnimator = GetComponent<ButtonAnimator>();
    }

    public void SetCurrent(bool isCurrent)
    {
        targetGraphic.color = isCurrent ? Colors.Green : Colors.Grey5;
        interactable = !isCurrent;
        buttonAnimator.enabled = !isCurrent;

        // The current dot keeps the animator's hover scale, since its animator is disabled.
        transform.localScale = isCurrent ? buttonAnimator.hoverScale : Vector3.one;
    }
}
