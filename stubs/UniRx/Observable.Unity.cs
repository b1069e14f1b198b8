// Stand-in for UniRx.Observable (part: the engine's frame loop): EveryUpdate, TimerFrame, DelayFrame, ThrottleFrame,
// ObserveEveryValueChanged, EveryApplicationPause/Focus, FromCoroutine, FromMicroCoroutine, ToYieldInstruction,
// Wait, TakeUntilDisable. Frames are counted by the MainThreadDispatcher's Update or end of frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UniRx.Triggers;

namespace UniRx
{
    public static partial class Observable
    {
        // The frame count from subscription (0, 1, 2, ...), once every Update.
        public static IObservable<long> EveryUpdate()
        {
            return Create<long>(o =>
            {
                long count = 0;
                return MainThreadDispatcher.AddFrameAction(FrameCountType.Update, () => o.OnNext(count++));
            });
        }

        // 0 after dueFrameCount frames have passed (0: at the next such point of a frame), then completes.
        public static IObservable<long> TimerFrame(int dueFrameCount) { return TimerFrame(dueFrameCount, FrameCountType.Update); }

        public static IObservable<long> TimerFrame(int dueFrameCount, FrameCountType frameCountType)
        {
            return Create<long>(o => AfterFrames(dueFrameCount, frameCountType, () => { o.OnNext(0L); o.OnCompleted(); }));
        }

        private static IDisposable AfterFrames(int frames, FrameCountType type, Action action)
        {
            int passed = 0;
            IDisposable handle = null;
            bool fired = false;
            handle = MainThreadDispatcher.AddFrameAction(type, () =>
            {
                if (fired || passed++ < frames) return;
                fired = true;
                handle.Dispose();
                action();
            });
            return handle;
        }

        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount) { return source.DelayFrame(frameCount, FrameCountType.Update); }

        // Each message is passed on frameCount frames later.
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType)
        {
            return Create<T>(o =>
            {
                var group = new CompositeDisposable();
                group.Add(source.Subscribe(new AnonymousObserver<T>(
                    x => group.Add(AfterFrames(frameCount, frameCountType, () => o.OnNext(x))),
                    ex => group.Add(AfterFrames(frameCount, frameCountType, () => o.OnError(ex))),
                    () => group.Add(AfterFrames(frameCount, frameCountType, o.OnCompleted)))));
                return group;
            });
        }

        // Passes a value on when frameCount frames have passed without a newer one.
        public static IObservable<T> ThrottleFrame<T>(this IObservable<T> source, int frameCount) { return source.ThrottleFrame(frameCount, FrameCountType.Update); }

        public static IObservable<T> ThrottleFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType)
        {
            return Create<T>(o =>
            {
                var timer = new SerialDisposable();
                bool has = false;
                T pending = default(T);
                var subscription = source.Subscribe(new AnonymousObserver<T>(x =>
                {
                    has = true;
                    pending = x;
                    timer.Disposable = AfterFrames(frameCount, frameCountType, () =>
                    {
                        if (!has) return;
                        has = false;
                        o.OnNext(pending);
                    });
                }, ex => { timer.Dispose(); o.OnError(ex); }, () =>
                {
                    timer.Dispose();
                    if (has) { has = false; o.OnNext(pending); }
                    o.OnCompleted();
                }));
                return new CompositeDisposable(subscription, timer);
            });
        }

        public static IObservable<bool> EveryApplicationPause() { return MainThreadDispatcher.OnApplicationPauseAsObservable(); }
        public static IObservable<bool> EveryApplicationFocus() { return MainThreadDispatcher.OnApplicationFocusAsObservable(); }

        // The selected value at once, then each frame it differs; completes when the target is gone (for engine
        // objects: destroyed).
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector,
            FrameCountType frameCountType = FrameCountType.Update, bool fastDestroyCheck = false) where TSource : class
        {
            return Create<TProperty>(o =>
            {
                var comparer = EqualityComparer<TProperty>.Default;
                var engineObject = source as UnityEngine.Object;
                Func<bool> gone = () => source == null || (engineObject as object != null && engineObject == null);
                if (gone()) { o.OnCompleted(); return Disposable.Empty; }
                TProperty last = propertySelector(source);
                o.OnNext(last);
                return MainThreadDispatcher.AddFrameAction(frameCountType, () =>
                {
                    if (gone()) { o.OnCompleted(); return; }
                    var current = propertySelector(source);
                    if (comparer.Equals(last, current)) return;
                    last = current;
                    o.OnNext(current);
                });
            });
        }

        // Runs the routine as an engine coroutine on the dispatcher; completes when it ends (stopped on dispose).
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine)
        {
            return FromCoroutine<Unit>((observer, token) => WithCompletion(coroutine(), observer));
        }

        private static IEnumerator WithCompletion(IEnumerator routine, IObserver<Unit> observer)
        {
            yield return routine;
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }

        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
        {
            return FromCoroutine<T>((observer, token) => coroutine(observer));
        }

        // The routine gets the observer to report on; its end without a report completes the observable.
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine)
        {
            return Create<T>(o =>
            {
                var cancel = new BooleanDisposable();
                MainThreadDispatcher.StartRoutine(RunCancelable(coroutine(o, new CancellationToken(cancel)), cancel, o.OnCompleted));
                return cancel;
            });
        }

        // Steps the routine until it ends or is canceled; nested routines are yielded to the engine as they are.
        private static IEnumerator RunCancelable(IEnumerator routine, ICancelable cancel, Action onEnd)
        {
            while (!cancel.IsDisposed)
            {
                if (!routine.MoveNext())
                {
                    onEnd();
                    yield break;
                }
                if (cancel.IsDisposed) yield break;
                yield return routine.Current;
            }
        }

        // Steps the routine once every dispatcher Update (yield null only, or nested routines); completes at its end.
        public static IObservable<Unit> FromMicroCoroutine(Func<IEnumerator> coroutine)
        {
            return Create<Unit>(o =>
            {
                var stack = new Stack<IEnumerator>();
                stack.Push(coroutine());
                IDisposable handle = null;
                bool finished = false;
                handle = MainThreadDispatcher.AddFrameAction(FrameCountType.Update, () =>
                {
                    if (finished || MainThreadDispatcher.StepMicro(stack)) return;
                    finished = true;
                    handle.Dispose();
                    o.OnNext(Unit.Default);
                    o.OnCompleted();
                });
                return handle;
            });
        }

        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source)
        {
            return new ObservableYieldInstruction<T>(source, true);
        }

        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source, bool throwOnError)
        {
            return new ObservableYieldInstruction<T>(source, throwOnError);
        }

        // Blocks the calling thread until the source ends; gives its last value, or throws its error.
        public static T Wait<T>(this IObservable<T> source)
        {
            using (var ended = new ManualResetEvent(false))
            {
                bool has = false;
                T last = default(T);
                Exception error = null;
                using (source.Subscribe(new AnonymousObserver<T>(
                    x => { has = true; last = x; },
                    ex => { error = ex; ended.Set(); },
                    () => ended.Set())))
                {
                    ended.WaitOne();
                }
                if (error != null) throw error;
                if (!has) throw new InvalidOperationException("sequence is empty");
                return last;
            }
        }

        // Ends the values when the component is disabled.
        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, UnityEngine.Component target)
        {
            return source.TakeUntil(target.OnDisableAsObservable());
        }
    }
}
