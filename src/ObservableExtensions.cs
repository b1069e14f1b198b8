/*
 * UniRx operators that gate a stream on a boolean stream or on a Unity Behaviour's enabled state,
 * switch to per-item inner streams, filter or flip booleans, and handle errors while letting
 * OperationCanceledException pass through or end the stream quietly.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public static class ObservableExtensions
{
    public static IObservable<T> WhileTrue<T>(
        this IObservable<T> source,
        IObservable<bool> condition,
        Func<IObservable<T>, IObservable<bool>, Func<T, bool, Tuple<T, bool>>, IObservable<Tuple<T, bool>>> withLatestFrom = null)
    {
        // Defaults to Observable.WithLatestFrom, so source items that arrive before the condition
        // has emitted are dropped.
        return (withLatestFrom ?? new Func<IObservable<T>, IObservable<bool>, Func<T, bool, Tuple<T, bool>>, IObservable<Tuple<T, bool>>>(Observable.WithLatestFrom))(source, condition, Tuple.Create)
            .Where(x => x.Item2)
            .Select(x => x.Item1);
    }

    public static IObservable<T> WhileEnabled<T>(this IObservable<T> o, Behaviour behaviour)
    {
        // The state is read once per item as it arrives, so items emitted while disabled are lost.
        return o.Where(_ => behaviour.isActiveAndEnabled);
    }

    public static IObservable<T> DeferWhileDisabled<T>(this IObservable<T> o, Behaviour behaviour)
    {
        // StartWith seeds the current state so CombineLatest can emit before any enable or disable
        // event.
        IObservable<bool> localObservable = Observable.Merge(
                behaviour.OnEnableAsObservable(),
                behaviour.OnDisableAsObservable())
                .Select(_ => behaviour != null && behaviour.isActiveAndEnabled)
                .StartWith(behaviour != null && behaviour.isActiveAndEnabled);

        // CombineLatest re-emits the latest source item when the behaviour becomes enabled again,
        // so an item seen while disabled is delivered on enable.
        return o.CombineLatest(localObservable, Tuple.Create)
            .Where(x => x.Item2)
            .Select(x => x.Item1);
    }

    public static IObservable<TResult> SelectAndSwitchWhereNotNull<T, TResult>(
        this IObservable<T> source,
        Func<T, IObservable<TResult>> selector) where T : class
    {
        // A null item switches to Empty, which drops the previous inner stream without emitting.
        return source.Select(t => t != null ? selector(t) : Observable.Empty<TResult>()).Switch();
    }

    public static IObservable<bool> Negate(this IObservable<bool> o)
    {
        return o.Select(x => !x);
    }

    public static IObservable<bool> WhereTrue(this IObservable<bool> o)
    {
        return o.Where(x => x);
    }

    public static IObservable<bool> WhereFalse(this IObservable<bool> o)
    {
        return o.Where(x => !x);
    }

    public static IObservable<T> CatchIfNotCanceled<T, TException>(
        this IObservable<T> o,
        Func<TException, IObservable<T>> errorHandler) where TException : Exception
    {
        // Cancellation is rethrown, so errorHandler never receives it.
        return o.Catch((TException ex) => ex is OperationCanceledException ? Observable.Throw<T>(ex) : errorHandler(ex));
    }

    public static IObservable<T> IgnoreCanceled<T>(this IObservable<T> o)
    {
        // Cancellation completes the stream silently, while other errors still propagate.
        return o.CatchIgnore<T, OperationCanceledException>(_ => { });
    }
}
