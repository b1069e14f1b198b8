/*
 * One background line of the tab grid, placed by its onset tick and tied to a parent measure. Its
 * dependencies are injected after creation: the converter maps ticks to x, and removal is handed
 * to the injected callback, which receives this line. Setting IsEvenMeasure recolors the stripe
 * with alternating measure colors, and SetMeasureWidth resizes the stripe.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using MusicScore;

public class TabBackgroundLine : MonoBehaviour
{
  const float selectionTweenTime = .2f;

  const float ghostAlphaValue = 1;

  const float normalAlphaValue = .5f;
  const float normalMeasureAlphaValue = .063f;

  public int onsetTick
  {
    get { return _onsetTick; }
    set
    {
      _onsetTick = value;
    }
  }

  public int durationTicks
  {
    get { return _durationTicks; }
    set
    {
      _durationTicks = value;
    }
  }

  int _onsetTick, _durationTicks;

  bool isMeasure;

  public Color normalMeasureLineColor;
  public Color unEvenMeasureColor;
  public Color evenMeasureColor;
  public Color addMeasureColor;

  public Image backgroundStripe;

  public Image exerciseRangeMarker1, exerciseRangeMarker2;

  CoordsToExerciseTimeConverter coordsToExerciseTimeConverter;

  TabMeasure parentTabMeasureBackingField;
  public TabMeasure ParentTabMeasure
  {
    get { return parentTabMeasureBackingField; }
  }

  Action<TabBackgroundLine> removedCallback;

  public void InjectDependencies(
    CoordsToExerciseTimeConverter argCoordsToExerciseTimeConverter,
    TabMeasure argParentTabMeasure,
    Action<TabBackgroundLine> argRemovedCallback)
  {
    coordsToExerciseTimeConverter = argCoordsToExerciseTimeConverter;
    parentTabMeasureBackingField = argParentTabMeasure;
    removedCallback = argRemovedCallback;
  }

  public bool IsMeasure
  {
    get
    {
      return isMeasure;
    }
    set
    {
      isMeasure = value;
    }
  }

  bool isEvenMeasure;
  public bool IsEvenMeasure
  {
    get
    {
      return isEvenMeasure;
    }
    set
    {
      isEvenMeasure = value;
      // The color is applied only in this setter, so the stripe keeps its prefab color until
      // IsEvenMeasure is first assigned.
      backgroundStripe.color = isEvenMeasure ? evenMeasureColor : unEvenMeasureColor;
    }
  }

  public bool IsMasterMeasure { get; set; }

  public void SetMeasureWidth(float width)
  {
    // sizeDelta is a struct copy, so it is changed and then assigned back; only the width changes
    // and the height is kept.
    Vector2 measureSizeDelta = backgroundStripe.GetComponent<RectTransform>().sizeDelta;
    measureSizeDelta.x = width;
    backgroundStripe.GetComponent<RectTransform>().sizeDelta = measureSizeDelta;
  }

  public void RemoveBackgroundLine()
  {
    removedCallback(this);
  }

  public void SnapGraphicsToClosestTick()
  {
    Vector3 position = transform.localPosition;
    position = transform.localPosition;
    // Only x moves while y and z stay as they were, and InjectDependencies must have run first.
    position.x = coordsToExerciseTimeConverter.ConvertTicksToXCoordinates(onsetTick);
    transform.localPosition = position;
  }
}
