/*
 * RawImage that shows the injected manager's current instrument background, cropped to fit its own
 * shape.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class InstrumentWidgetBackground : RawImage
{
    private InstrumentBackgroundManager backgroundManager;

    [Inject]
    public void Initialize(InstrumentBackgroundManager manager)
    {
        backgroundManager = manager;
    }

    protected override void Awake()
    {
        base.Awake();
        
        // Deferred to the end of the current frame; AddTo ends the subscription if the component
        // is destroyed first.
        Observable
        .TimerFrame(0, FrameCountType.EndOfFrame)
        .Subscribe(frame =>
        {
            texture = backgroundManager.CurrentBackground;
            var aspect = rectTransform.rect.height / rectTransform.rect.width;
            // Keeps full width and takes a vertically centered band, e.g. 200 wide by 100 tall
            // gives aspect 0.5, so y is 0.25 and height 0.5.
            uvRect = new Rect(0, (1 - aspect) * 0.5f, 1, aspect);
        })
        .AddTo(this);
    }
}
