/*
 * Builds a scrollable list of part rows, holding either only the selected part or every part, and
 * reports through an observable. Populate is deferred, so nothing changes until it is subscribed.
 * It then records the lock, part index and end-screen flags and resets the scroll view. Next it
 * fills the rows, emits once, and completes after a timer that outlasts the staggered star
 * animations. Lock state cascades down the list: a part is locked if the list is locked or any
 * earlier part was locked or had zero stars. Subclasses supply the part count, the star lookup and
 * the per-row setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(DynamicScrollRect))]
public abstract class PartList<TView, TModel> : MonoBehaviour where TView : PartItem<TModel>
{
    public const float TimeBetweenPartAnimations = 0.6f;
    public const float TimeBeforeAnimations = 0.7f;
    
    public TView PartItemPrefab;
    
    [SerializeField]
    private DynamicScrollRect scrollRect;
    
    public bool GoldStarsInAllParts {
        get {
            // Checks exactly four stars on every created row and ignores lock state; a list with
            // no rows yields true.
            return partItems.All(item => GetStarCount(item.PartIndex, IsForEndScreen) == 4);
        }
    }
    public bool IsLocked { get; private set; }
    public int? PartIndex { get; private set; }
    public bool IsForEndScreen { get; private set; }
    
    protected List<TView> partItems = new List<TView>();
    protected IDisposable populateDisposable;
    protected GuidedLessonState guidedLessonState;

    protected abstract int PartCount { get; }

    protected IObservable<Unit> Populate(bool IsLocked, int? PartIndex, bool IsForEndScreen, bool shouldAnimate, bool shouldRenderAllParts = false, Action<int> onPlaySelected = null)
    {
        return Observable.Defer(
            () => {
                this.IsLocked = IsLocked;
                this.PartIndex = PartIndex;
                this.IsForEndScreen = IsForEndScreen;
                scrollRect.Initialize(true);
                // A single row is built only when a part index is set and rendering all parts is
                // not requested. In the all-parts case only the selected part animates, or every
                // part animates when no index is set.
                return this.PartIndex.HasValue && !shouldRenderAllParts
                    ? PopulateOnePart(shouldAnimate, onPlaySelected)
                    : PopulateAllParts(
                        index => shouldAnimate && (!PartIndex.HasValue || PartIndex.Value == index),
                        onPlaySelected
                    );
            }
        ).Do(
            _ => {
                for (var i = 0; i < partItems.Count; i++) {
                    var line = partItems[i].Line;
                    if (line != null) {
                        // only the last entry should not have a line 
                        line.gameObject.SetActive(i < partItems.Count - 1);
                    }
                }

                scrollRect.Arrange();
            }
        );
    }

    protected abstract void PopulatePartItem(TView item, int partIndex, int? starCount, bool animate, float animationDelay, Action<int> onPlaySelected = null);

    protected virtual void OnDestroy()
    {
        // Disposes whatever subscription is held in populateDisposable; nothing in this class
        // assigns it.
        Disposable.SafeDispose(ref populateDisposable);
    }

    protected abstract int GetStarCount(int partIndex, bool isForEndScreen);

    private static float GetDelayForPartAnimation(int animationIndex)
    {
        // Each step adds 0.6 s to a 0.42 s base: index 0 gives (0.7 + 0) * 0.6 = 0.42 s and index
        // 2 gives 1.62 s.
        return (TimeBeforeAnimations + animationIndex) * TimeBetweenPartAnimations;
    }
    
    private IObservable<Unit> PopulateAllParts(Func<int, bool> shouldAnimate, Action<int> onPlaySelected = null)
    {
        return Observable.Create<Unit>(
            observer => {
                CreatePartItems(PartCount);
                // Seeds the cascade, so a locked list locks every part.
                var wasPartLocked = IsLocked;
                var animCount = 0;
                for (var index = 0; index < PartCount; index++) {
                    var animate = shouldAnimate(index);
                    // The returned flag locks the next part; stars of 3, 0, 2 leave the first two
                    // parts unlocked and lock the third, because the zero-star part blocks what
                    // follows.
                    wasPartLocked = PopulatePartItem(partItems[index], index, wasPartLocked, IsForEndScreen, animate, animCount, onPlaySelected);
                    if (animate) {
                        // Only animated rows advance the delay slot, so rows without animation do
                        // not push later animations back.
                        animCount++;
                    }
                }

                observer.OnNext(Unit.Default);
                // Completion waits for the slot just after the last animated row; two animated
                // rows complete after (0.7 + 2) * 0.6 = 1.62 s.
                var completionTimeout = Observable
                   .Timer(TimeSpan.FromSeconds(GetDelayForPartAnimation(animCount)))
                   .Subscribe(
                        _ => observer.OnCompleted()
                    );
                // Unsubscribing before the timer fires cancels it, so OnCompleted is never sent.
                return Disposable.FromAction(
                    () => {
                        Disposable.SafeDispose(ref completionTimeout);
                    }
                );
            }
        );
    }
    
    private IObservable<Unit> PopulateOnePart(bool shouldAnimate, Action<int> onPlaySelected = null)
    {
        return Observable.Create<Unit>(
            observer => {
                CreatePartItems(1);
                // Uses the list-wide lock directly and the selected part's own index for the star
                // lookup, placed in row slot 0.
                PopulatePartItem(partItems[0], PartIndex.Value, IsLocked, IsForEndScreen, shouldAnimate, 0, onPlaySelected);
                observer.OnNext(Unit.Default);
                var completionTimeout = Observable
                   .Timer(TimeSpan.FromSeconds(GetDelayForPartAnimation(shouldAnimate ? 1 : 0)))
                   .Subscribe(
                        _ => observer.OnCompleted()
                    );
                return Disposable.FromAction(
                    () => {
                        Disposable.SafeDispose(ref completionTimeout);
                    }
                );
            }
        );
    }
    
    private void CreatePartItems(int count)
    {
        // Keeps existing row objects by trimming from the end or instantiating more under the
        // scroll content, so repopulating does not rebuild every row.
        if (partItems.Count == count) {
            return;
        }
        while (partItems.Count > count) {
            var lastIndex = partItems.Count - 1;
            Destroy(partItems[lastIndex].gameObject);
            partItems.RemoveAt(lastIndex);
        }
        for (var i = partItems.Count; i < count; i++) {
            partItems.Add(InstantiateExtensions.InstantiateAndPrepare(scrollRect.Content, PartItemPrefab));
        }
    }

    private bool PopulatePartItem(TView item, int partIndex, bool isLocked, bool isForEndScreen, bool animate, int animationIndex, Action<int> onPlaySelected = null)
    {
        // A locked part gets a null star count, which the row shows as a lock.
        var num = isLocked ? null : GetStarCount(partIndex, isForEndScreen) as int?;
        PopulatePartItem(item, partIndex, num, animate, GetDelayForPartAnimation(animationIndex), onPlaySelected);
        // A zero-star part locks the following part; a null count here only occurs when this part
        // was already locked.
        return isLocked || (num == 0 && num != null);
    }
}
