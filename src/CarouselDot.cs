/*
 * A carousel page-indicator button: SetCurrent turns the current dot green and non-interactive,
 * disables its ButtonAnimator and holds that animator's hover scale, while other dots go grey at
 * normal scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarouselDot : Button
{
    private ButtonAnimator buttonAnimator;

    public int Index { get; set; }

    protected override void Awake()
    {
        base.Awake();

        // SetCurrent reads this animator, so Awake must have run first.
        buttonAnimator = GetComponent<ButtonAnimator>();
    }

    public void SetCurrent(bool current)
    {
        targetGraphic.color = current ? Colors.Green : Colors.Grey5;
        interactable = !current;
        buttonAnimator.enabled = !current;
        transform.localScale = current ? buttonAnimator.hoverScale : Vector3.one;
    }
}
