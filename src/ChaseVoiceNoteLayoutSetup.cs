using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lays out the note bars of a chase-the-note exercise. Each rect is a note: x and width are its
/// start and length in seconds, y its MIDI number, height one semitone. The bars are placed by
/// anchors inside this object so that VisibleRect (the MIDI area shown) fills it. Elements are
/// made from the prefab on demand and reused after DisposeAllElements.
/// </summary>
public class ChaseVoiceNoteLayoutSetup : MonoBehaviour
{
    public RectTransform ElementPrefab;

    public Rect VisibleRect { get; set; }

    private readonly List<RectTransform> elements = new List<RectTransform>();
    private readonly List<RectTransform> unused = new List<RectTransform>();

    /// <summary>
    /// Builds one element per rect. The notes are spread over the whole width, from the start of
    /// the first to the end of the last; with margins a bar keeps a little space on each side.
    /// </summary>
    public void SetRectData(ReadOnlyCollection<Rect> rects, bool useMargins)
    {
        float start = float.MaxValue;
        float end = float.MinValue;
        foreach (Rect rect in rects)
        {
            start = Mathf.Min(start, rect.xMin);
            end = Mathf.Max(end, rect.xMax);
        }
        float length = end > start ? end - start : 1f;
        float height = VisibleRect.height > 0f ? VisibleRect.height : 1f;
        foreach (Rect rect in rects)
        {
            RectTransform element = NewElement();
            float margin = useMargins ? 0.01f : 0f;
            float yMin = Mathf.Clamp01((rect.yMin - VisibleRect.yMin) / height);
            float yMax = Mathf.Clamp01((rect.yMax - VisibleRect.yMin) / height);
            element.anchorMin = new Vector2((rect.xMin - start) / length + margin, yMin);
            element.anchorMax = new Vector2(Mathf.Max((rect.xMax - start) / length - margin, (rect.xMin - start) / length + margin), yMax);
            element.offsetMin = Vector2.zero;
            element.offsetMax = Vector2.zero;
            element.gameObject.SetActive(true);
            elements.Add(element);
        }
    }

    /// <summary>The element of the note at the index, or null past the end.</summary>
    public RectTransform GetElementAtIndex(int index)
    {
        return index >= 0 && index < elements.Count ? elements[index] : null;
    }

    /// <summary>Hides every element for reuse; onDispose sees each one first.</summary>
    public void DisposeAllElements(Action<RectTransform> onDispose)
    {
        foreach (RectTransform element in elements)
        {
            if (onDispose != null)
                onDispose(element);
            element.gameObject.SetActive(false);
            unused.Add(element);
        }
        elements.Clear();
    }

    public void SetLabel(int index, string label)
    {
        RectTransform element = GetElementAtIndex(index);
        if (element == null)
            return;
        Text text = element.GetComponentInChildren<Text>(true);
        if (text != null)
            text.text = label;
    }

    public void SetNoteColor(int index, Color color)
    {
        RectTransform element = GetElementAtIndex(index);
        if (element == null)
            return;
        Graphic graphic = element.GetComponent<Graphic>();
        if (graphic != null)
            graphic.color = color;
    }

    private RectTransform NewElement()
    {
        if (unused.Count > 0)
        {
            RectTransform reused = unused[unused.Count - 1];
            unused.RemoveAt(unused.Count - 1);
            return reused;
        }
        RectTransform parent = GetComponent<RectTransform>();
        return parent.InstantiateUGUI(ElementPrefab, false);
    }
}
