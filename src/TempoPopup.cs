using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Controller for in-editor tempo editing tooltip.
/// </summary>
public class TempoPopup : PositionedPopup
{
    [SerializeField] private GameObject dialBg;
    [SerializeField] private Text dialTempoLabel;

    private float originalTempo;

    private float tempoBackingField;
    public float Tempo
    {
        get
        {
            return tempoBackingField;
        }
        set
        {
            // The value is rounded, then clamped to 20–480, and the label is refreshed. For
            // example, 487.6 becomes 488, then 480; 19.4 becomes 19, then 20.
            tempoBackingField = Mathf.Clamp(Mathf.Round(value), 20f, 480f);
            ChangeTempoText((int)tempoBackingField);
        }
    }
    private bool isTempoChanged;

    private Action<float, bool, AudioSyncLine> closeTempoPopupCallback;
    private AudioSyncLine syncLine;

    /// Mark: - Initializing

    public void InjectDependencies(AudioSyncLine syncLine, Action<float, bool, AudioSyncLine> callback)
    {
        this.syncLine = syncLine;
        closeTempoPopupCallback = callback;
    }

    public override void SetPopupPointerDirection(ExtensionMethods.CanvasCoordinateExtensions.Direction pointerDirection)
    {
        // Unlike the base class, this ignores the offsets, leaves the anchors alone and does no
        // null check. For example, a 200x100 popup pointing DOWN puts the pointer at (100, -28).
        Vector2 size = gameObject.GetComponent<RectTransform>().sizeDelta;
        switch (pointerDirection)
        {
            case ExtensionMethods.CanvasCoordinateExtensions.Direction.LEFT :
                pointer.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(22, 0);
                pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                break;
            case ExtensionMethods.CanvasCoordinateExtensions.Direction.DOWN :
                pointer.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(size.x / 2, -size.y / 2 + 22);
                pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
                break;
            default:
                pointer.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(22, 0);
                pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                break;
        }
    }

    /// <summary>
    /// Called once at the popup's initialization.
    /// </summary>
    /// <param name="tempo">Tempo.</param>
    public void SetTempo(float tempo)
    {
        Tempo = tempo;
        // This is the baseline that RotateDial compares against to decide whether anything
        // changed.
        originalTempo = tempo;
    }

    /// Mark: - UI Updates

    /// <summary>
    /// Call with tempo change of delta.
    /// </summary>
    /// <param name="delta">Delta.</param>
    public void RotateDial(float delta, Action<float> callback)
    {
        // The delta goes through the rounding setter. For example, 120 plus 0.4 stays at 120.
        Tempo += delta;
        // Returning to the starting tempo counts as unchanged, but any rotation still turns the
        // dial and updates the sync line and callback, so they follow it back.
        isTempoChanged = originalTempo != Tempo;
        if (delta != 0f)
        {
            dialBg.transform.Rotate(Vector3.back, delta);
            syncLine.Tempo = Tempo;
            callback(Tempo);
        }
    }

    protected override void HandleBackgroundClick()
    {
        // Reports the final tempo, the changed flag and the sync line before the base close fades
        // out.
        closeTempoPopupCallback(Tempo, isTempoChanged, syncLine);
        base.HandleBackgroundClick();
    }

    private void ChangeTempoText(int tempo)
    {
        dialTempoLabel.text = tempo.ToString();
    }
}
