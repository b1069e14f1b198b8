using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using UniRx;
using UniRx.Triggers;

/// <summary>
/// Reuses a small set of row views built from unitPrototype. Each row is placed by index, and only
/// rows near the viewport exist. Initialize must run before Populate, because the unit list and
/// IsScrolling are created there.
/// </summary>
public class FrugalScrollRect : ScrollRect
{
    [SerializeField]
    RectTransform unitPrototype;

    IFrugalScrollUnitPopulator source;

    //Initial value is 0.
    Pool<IFrugalScrollUnit> unitPool;
    //Initial value is 0.
    List<IFrugalScrollUnit> recyclableUnits;

    //Initial value is 0.
    int sourceUnitCount;

    //Initial value is 0.
    //The number of units that fit in the viewport.
    float unitCountInViewport;

    //Initial value is null (not yet initialized). It's assigned in Initialize().
    RectTransform.Axis? scrollingLayout;

    UniRx.ReactiveProperty<int?> startIndex = new UniRx.ReactiveProperty<int?>();

    //Initial value is 0.
    float startNormalizedPosition;

    UniRx.Subject<int> indexingSubject = new UniRx.Subject<int>();

    /// <summary>
    /// Initial value = Vector2.Zero.The scroll position when Recycle() method was last called.
    /// </summary>
    Vector2 lastNormalizedPosition;

    float contentMinusViewportLength;

    //Initial value is 0.
    float canvasScaleFactor;

    IDisposable initDisposable;
    IDisposable recyclingDisposable;
    IDisposable updateDisposable;
    IDisposable scrollEventDisposable;

    //To hold data to be sent to FrugalScrollRect.OnEndDrag() manually from method Halt().
    //It is null when no drag is in progress.
    PointerEventData lastPointerEventData;

    /// <summary>
    /// Logger for this class.
    /// </summary>
    static readonly YLog Log = new YLog(nameof(FrugalScrollRect), YLog.Level.Info);

    /// <summary>
    /// The progress of a scroll animation is determined by the velocity square.When it is not greater than this value, IsScrolling becomes false. The default value = 2.
    /// </summary>
    const float VelocitySqrMagnitudeBaseline = 2f;

    /// <summary>
    /// Initialize a roulette wheel.If <paramref name="startPosition" /> is specified, the roulette wheel is initialized at a specified position instead of zero.
    /// </summary>
    /// <param name="unitSource">Source that fills the units.</param>
    /// <param name="startPosition">Start normalized position.A value range is 0-1.</param>
    /// <param name="initializesAtEndOfFrame">If it's true, the roulette wheel is initialized at the end of a frame.</param>
    /// <param name="unitCount">If specified, the units are populated with this count.</param>
    /// <param name="axis">If specified, the scrolling is limited to this axis.</param>
    /// <param name="prototype">If specified, replaces the unit prototype.</param>
    public void Initialize(IFrugalScrollUnitPopulator unitSource, float startPosition = 0f, bool initializesAtEndOfFrame = false, int? unitCount = null, RectTransform.Axis? axis = null, IFrugalScrollUnit prototype = null)
    {
        // A non-null source marks the instance as initialized. A second call only logs a warning
        // and keeps the first setup.
        if (source != null)
        {
            Log.Warning("The instance '{0}' has been already initialized.", name);
            return;
        }
        source = unitSource;
        unitPool = new Pool<IFrugalScrollUnit>(() => CreateUnit(), 0, 0);

        recyclableUnits = new List<IFrugalScrollUnit>();
        // Read once here and reused for every later visibility check in ShiftUnits.
        canvasScaleFactor = GetComponentInParent<Canvas>().scaleFactor;
        IsScrolling = new ReactiveProperty<bool>();

        if (axis != null)
        {
            scrollingLayout = axis.Value;

            horizontal = axis.Value == RectTransform.Axis.Horizontal;
            vertical = axis.Value == RectTransform.Axis.Vertical;
        }
        else
        {
            // With no axis given, vertical wins when the inspector enables both.
            scrollingLayout = vertical ? RectTransform.Axis.Vertical : RectTransform.Axis.Horizontal;
        }

        if (prototype != null)
        {
            try
            {
                unitPrototype = prototype.RectTransform;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return;
            }
        }
        // Units are positioned by SetPosition and the content size is set in SetUp, so a layout
        // group or size fitter would fight both.
        Destroy(content.GetComponent<LayoutGroup>());
        Destroy(content.GetComponent<ContentSizeFitter>());
        //To detect a click event, the size of the content is adjusted with an empty image.
        content.gameObject.AddComponent<EmptyGraphic>();

        if (initializesAtEndOfFrame)
        {
            // Replaces any pending deferred init. OnDestroy disposes it, so a destroyed object
            // never runs it.
            Disposable.SafeAssign(ref initDisposable, () => Observable.TimerFrame(1, FrameCountType.EndOfFrame).Subscribe(_ => Initialize(startPosition, unitCount)));
            return;
        }
        Initialize(startPosition, unitCount);
    }

    void Initialize(float startPosition, int? unitCount = null)
    {
        startNormalizedPosition = Mathf.Clamp01(startPosition);
        if (unitCount != null)
        {
            Populate(unitCount.Value);
        }

        // Every new start index is forwarded to OnIndexingChanged. A null start index is skipped.
        startIndex.Subscribe(index =>
        {
            if (index.HasValue)
            {
                indexingSubject.OnNext(index.Value);
            }
        }).AddTo(this);
    }

    public int MaxFullUnitsInViewport { get; private set; }
    public int MaxVisibleUnitsInViewport { get; private set; }

    /// <summary>
    /// Populate all units in this content.<paramref name="count" /> must be any integer that is greater than or equal to 0.
    /// </summary>
    /// <param name="count">Unit count.</param>
    /// <param name="keepsScrollPosition">If it's true, the scroll position is shifted by the length of the previous content.</param>
    public void Populate(int count, bool keepsScrollPosition = false)
    {
        // The old count and index are captured before SetUp overwrites them, and are compared
        // afterwards.
        var previousRouletteSize = sourceUnitCount;
        var previousStartIndex = startIndex.Value;

        // Sets the int type to the field sourceUnitCount
        sourceUnitCount = count;

        Disposable.SafeDispose(ref recyclingDisposable);
        Disposable.SafeDispose(ref updateDisposable);
        Disposable.SafeDispose(ref scrollEventDisposable);

        // The old position is kept only when rows were already shown. With no previous rows there
        // is no old content to shift by.
        keepsScrollPosition &= (recyclableUnits.Count != 0);
        // Stops momentum and any drag in progress, so a drag cannot keep scrolling the rebuilt
        // content.
        Halt();

        PrepareResources();
        SetUp(keepsScrollPosition, previousRouletteSize);

        //Notify when the size of the Content changes.
        if (sourceUnitCount != previousRouletteSize && previousStartIndex != null)
        {
            // ReactiveProperty does not re-emit an equal value. When the count changes but the
            // start index stays the same, listeners are notified here directly.
            if (previousStartIndex == startIndex.Value)
                indexingSubject.OnNext(startIndex.Value.Value);
        }
    }

    public UniRx.IObservable<PullingInfo> ObservePulling(
        float threshold = 10f, PullDirection? direction = null)
    {
        // A negative threshold becomes 0.
        threshold = Mathf.Clamp(threshold, 0f, Mathf.Abs(threshold));
        var pulling = this.UpdateAsObservable()
            .Select(_ =>
            {
                if (this.contentMinusViewportLength <= 0f || !this.enabled)
                {
                    return PullingInfo.Empty;
                }

                var magnitude = 0f;
                var pullDirection = PullDirection.None;

                if (this.scrollingLayout == RectTransform.Axis.Horizontal)
                {
                    if (this.normalizedPosition.x < 0f)
                    {
                        // Overscroll beyond the edge, in content units. For example, a scroll
                        // range of 1500 at y = -0.02 gives 30. With threshold 10 this reports a
                        // pull of 20.
                        magnitude = -this.normalizedPosition.x * this.contentMinusViewportLength;
                        pullDirection = PullDirection.Left;
                    }
                    else if (this.normalizedPosition.x > 1f)
                    {
                        magnitude = (this.normalizedPosition.x - 1f) * this.contentMinusViewportLength;
                        pullDirection = PullDirection.Right;
                    }
                }
                else if (this.normalizedPosition.y < 0f)
                {
                    magnitude = -this.normalizedPosition.y * this.contentMinusViewportLength;
                    pullDirection = PullDirection.Up;
                }
                else if (this.normalizedPosition.y > 1f)
                {
                    magnitude = (this.normalizedPosition.y - 1f) * this.contentMinusViewportLength;
                    pullDirection = PullDirection.Down;
                }

                // Only the part beyond the threshold is reported.
                return (magnitude > threshold) ? new PullingInfo(pullDirection, magnitude - threshold) : PullingInfo.Empty;
            })
            .Where(info => info.Magnitude > 0f)
            .DistinctUntilChanged();

        // Pulls below the threshold are filtered out, so nothing is emitted when a pull ends.
        // DistinctUntilChanged drops repeats of the same reading.
        return direction != null ? pulling.Where(info => info.Direction == direction.Value) : pulling;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        // Kept so that Halt can end this drag by hand.
        lastPointerEventData = eventData;
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        lastPointerEventData = null;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Disposable.SafeDispose(ref initDisposable);
        Disposable.SafeDispose(ref recyclingDisposable);
        Disposable.SafeDispose(ref updateDisposable);
        Disposable.SafeDispose(ref scrollEventDisposable);
    }

    /// <summary>
    /// Prepare content units.
    /// </summary>
    void PrepareResources()
    {
        // For example, a 500 viewport with 120 rows gives 4.17 rows. That makes MaxVisible 6: a
        // partly shown row at each end. MaxFull is 4.
        var unitSize = unitPrototype.rect.size;

        unitCountInViewport = (scrollingLayout == RectTransform.Axis.Horizontal) ?
            viewport.rect.width / unitSize.x : viewport.rect.height / unitSize.y;

        MaxVisibleUnitsInViewport = Mathf.CeilToInt(unitCountInViewport) + 1;
        MaxFullUnitsInViewport = (int)unitCountInViewport;

        // Populate only enough units to fill a viewport.
        var unitCount = Math.Min(sourceUnitCount, MaxVisibleUnitsInViewport);
        var delta = unitCount - recyclableUnits.Count;
        if (delta > 0)
        {
            for (var i = 0; i < delta; i++)
            {
                recyclableUnits.Add(unitPool.Get());
            }
        }
        else if (delta < 0)
        {
            // Surplus rows at the tail are hidden and returned to the pool, not destroyed.
            var units = recyclableUnits.GetRange(unitCount, -delta);
            foreach (var unit in units)
            {
                unit.Activate(false);
                unitPool.Return(unit);
            }
            recyclableUnits.RemoveRange(unitCount, -delta);
        }

        // Every row is hidden here. SetUp re-activates only those with a valid index, so rows past
        // the item count stay hidden.
        recyclableUnits.ForEach(unit => unit.Activate(false));
    }

    void SetUp(bool keepsScrollPosition, int previousUnitCount)
    {
        float length = 0f;
        float shiftLength = 0f;

        float unitLength = 0f;
        var viewportLength = 0f;

        var unitSize = unitPrototype.rect.size;

        switch (scrollingLayout.Value)
        {
            case RectTransform.Axis.Horizontal:
                unitLength = unitSize.x;
                shiftLength = unitSize.x * previousUnitCount;
                length = unitSize.x * sourceUnitCount;
                viewportLength = viewport.rect.size.x;
                content.SetWidth(length);
                break;

            case RectTransform.Axis.Vertical:
                unitLength = unitSize.y;
                shiftLength = unitSize.y * previousUnitCount;
                length = unitSize.y * sourceUnitCount;
                viewportLength = viewport.rect.size.y;
                content.SetHeight(length);
                break;
        }

        contentMinusViewportLength = length - viewportLength;

        //Checks whether the content is longer than the viewport, that is, whether scrolling occurs.
        bool isScrollable = contentMinusViewportLength > 0f;

        // The position is reset only when the item count changes. Otherwise the current scroll
        // position is kept.
        if (previousUnitCount != sourceUnitCount)
        {
            // With rows of 100, 10 old and 20 new items, and a 500 viewport: the range is 1500 and
            // the shift is 1000, giving 500/1500 = 0.333.
            NormalizedPosition = keepsScrollPosition && isScrollable ? (contentMinusViewportLength - shiftLength) / contentMinusViewportLength : startNormalizedPosition;
        }

        // For example, position 0.5 × range 1500 / row 100 gives index 7, clamped to 0..count-1.
        startIndex.Value = isScrollable ? Mathf.Clamp((int)(NormalizedPosition * contentMinusViewportLength / unitLength), 0, sourceUnitCount - 1) : 0;

        var index = startIndex.Value.Value;
        foreach (var unit in recyclableUnits)
        {
            if (index >= sourceUnitCount)
                break;

            unit.SetPosition(index, scrollingLayout.Value);
            unit.Activate(true);

            source.PopulateUnit(unit, index);

            index += 1;
        }

        // Content shorter than the viewport gets no scrolling or recycling subscriptions, so
        // IsScrolling stays false.
        if (!isScrollable)
            return;

        // After content filling, scroll is possible
        updateDisposable = this.UpdateAsObservable().Subscribe(_ => IsScrolling.Value = (velocity.sqrMagnitude > VelocitySqrMagnitudeBaseline));

        if (PlatformDefines.Standalone)
        {
            scrollEventDisposable = this.OnScrollAsObservable().Subscribe(eventData => IsScrolling.Value |= eventData.IsScrolling());
        }

        // If amount of contents does not exceed amount of recyclableUnits, no recycling is needed.
        if (sourceUnitCount <= recyclableUnits.Count)
            return;

        // Set before subscribing, so the first Recycle compares against the current position and
        // not a stale one.
        lastNormalizedPosition = normalizedPosition;

        recyclingDisposable = this.OnValueChangedAsObservable().Subscribe(_ => Recycle());
    }

    /// <summary>
    /// Recycle units.
    /// </summary>
    void Recycle()
    {
        // Judges scrolling direction.
        var scrollDirection = lastNormalizedPosition - normalizedPosition;

        switch (scrollingLayout.Value)
        {
            case RectTransform.Axis.Horizontal:
                // While both the previous and current positions lie past the same edge, the
                // content is over-scrolled or bouncing back, and no rows are moved.
                if (normalizedPosition.x < 0f && lastNormalizedPosition.x <= 0f || normalizedPosition.x > 1f && lastNormalizedPosition.x >= 1f)
                return;
                ShiftUnits(scrollDirection.x);
                break;

            case RectTransform.Axis.Vertical:                
                if (normalizedPosition.y < 0f && lastNormalizedPosition.y <= 0f || normalizedPosition.y > 1f && lastNormalizedPosition.y >= 1f)
                return;
                ShiftUnits(scrollDirection.y);
                break;
        }

        lastNormalizedPosition = normalizedPosition;
    }

    /// <summary>
    /// Moves units that left the viewport to the other end, recursively, until the first or last unit is visible or the index leaves the range.
    /// </summary>
    /// <param name="delta">Scroll delta.</param>
    void ShiftUnits(float delta)
    {
        // A negative delta means the normalized position grew. The first row moves to the end once
        // it is off-screen.
        if (delta < 0f)
        {
            var unit = recyclableUnits.First();
            if (unit.RectTransform.IsVisibleIn(viewport, canvasScaleFactor))
                return;

            // This is the index just past the last shown row. The shift stops once it would reach
            // the item count.
            var index = startIndex.Value.Value + recyclableUnits.Count;
            var nextIndex = index + 1;

            if (nextIndex > sourceUnitCount)
                return;

            startIndex.Value += 1;

            recyclableUnits.RemoveAt(0);
            recyclableUnits.Add(unit);

            unit.SetPosition(index, scrollingLayout.Value);
            unit.Activate(true);

            // Puts data in.
            source.PopulateUnit(unit, index);

            //------The recursive function.------
            ShiftUnits(delta);
        }
        else
        {
            // The opposite direction: the last row moves to the front, but never below index 0.
            var unit = recyclableUnits.Last();
            if (unit.RectTransform.IsVisibleIn(viewport, canvasScaleFactor))
                return;

            var previousIndex = startIndex.Value - 1;
            if (previousIndex < 0)
                return;

            startIndex.Value -= 1;

            recyclableUnits.RemoveAt(recyclableUnits.Count - 1);
            recyclableUnits.Insert(0, unit);

            unit.SetPosition(previousIndex.Value, scrollingLayout.Value);
            unit.Activate(true);

            // Puts data in.
            source.PopulateUnit(unit, previousIndex.Value);

            //------The recursive function.------
            ShiftUnits(delta);
        }
    }

    IFrugalScrollUnit CreateUnit()
    {
        return content.InstantiateAndPrepare(unitPrototype).GetComponent<IFrugalScrollUnit>();
    }

    /// <summary>
    /// Halts all movements of a wheel and its child component
    /// </summary>
    void Halt()
    {
        //Stops content movement. => ScrollRect.StopMovement().
        StopMovement();

        IsScrolling.Value = false;
        //OnEndDrag if the scrolling has been caused by a drag
        if (lastPointerEventData != null)
        {
            // Clearing pointerDrag stops the event system from sending further drag events to this
            // object for this pointer.
            lastPointerEventData.pointerDrag = null;
            OnEndDrag(lastPointerEventData);
            lastPointerEventData = null;
        }
    }

    #region VariousParameterTypes

    public struct PullingInfo {
        public PullingInfo(PullDirection direction, float magnitude)
        {
            // A struct constructor must fully assign this before auto-property setters can run.
            this = new PullingInfo();
            Direction = direction;
            Magnitude = magnitude;
        }

        public PullDirection Direction { get; private set; }

        public float Magnitude { get; private set; }

        public static readonly PullingInfo Empty = new PullingInfo(PullDirection.None, 0.0f);
    }

    public enum PullDirection
    {
        Up,
        Right,
        Down,
        Left,
        None,
    }

    #endregion

    public UniRx.IObservable<int> OnIndexingChanged
    {
        get
        {
            return indexingSubject.AsObservable();
        }
    }

    public UniRx.ReactiveProperty<bool> IsScrolling { get; private set; }

    public float NormalizedPosition
    {
        get
        {
            return scrollingLayout == RectTransform.Axis.Horizontal ? horizontalNormalizedPosition : verticalNormalizedPosition;
        }
        private set
        {
            if (scrollingLayout.HasValue)
            {
                switch (scrollingLayout.Value)
                {
                    case RectTransform.Axis.Horizontal:
                        horizontalNormalizedPosition = value;
                        break;
                    case RectTransform.Axis.Vertical:
                        verticalNormalizedPosition = value;
                        break;
                }
            }
        }
    }
}
