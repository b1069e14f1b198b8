// Stand-in for UniRx.Observable (part: the factories that need no engine): Create, Return, Empty, Never, Throw,
// Defer, Start, FromEvent, WhenAll, static CombineLatest/Merge/Zip.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UniRx
{
    public static partial class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
        {
            if (subscribe == null) throw new ArgumentNullException("subscribe");
            return new Operators.CreateObservable<T>(subscribe);
        }

        public static IObservable<T> Return<T>(T value)
        {
            return Create<T>(o => { o.OnNext(value); o.OnCompleted(); return Disposable.Empty; });
        }

        public static IObservable<Unit> ReturnUnit() { return Return(Unit.Default); }

        public static IObservable<T> Empty<T>()
        {
            return Create<T>(o => { o.OnCompleted(); return Disposable.Empty; });
        }

        public static IObservable<T> Never<T>()
        {
            return Create<T>(o => Disposable.Empty);
        }

        public static IObservable<T> Throw<T>(Exception error)
        {
            return Create<T>(o => { o.OnError(error); return Disposable.Empty; });
        }

        public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory)
        {
            return Create<T>(o =>
            {
                IObservable<T> source;
                try { source = observableFactory(); }
                catch (Exception ex) { o.OnError(ex); return Disposable.Empty; }
                return source.Subscribe(o);
            });
        }

        // Runs the function once per subscription on the scheduler (the thread pool unless given).
        public static IObservable<T> Start<T>(Func<T> function) { return Start(function, Scheduler.ThreadPool); }

        public static IObservable<T> Start<T>(Func<T> function, IScheduler scheduler)
        {
            return Create<T>(o => scheduler.Schedule(() =>
            {
                T result;
                try { result = function(); }
                catch (Exception ex) { o.OnError(ex); return; }
                o.OnNext(result);
                o.OnCompleted();
            }));
        }

        public static IObservable<Unit> Start(Action action) { return Start(action, Scheduler.ThreadPool); }

        public static IObservable<Unit> Start(Action action, IScheduler scheduler)
        {
            return Start(() => { action(); return Unit.Default; }, scheduler);
        }

        public static IObservable<T> FromEvent<T>(Action<Action<T>> addHandler, Action<Action<T>> removeHandler)
        {
            return Create<T>(o =>
            {
                Action<T> handler = o.OnNext;
                addHandler(handler);
                return Disposable.Create(() => removeHandler(handler));
            });
        }

        public static IObservable<Unit> FromEvent(Action<Action> addHandler, Action<Action> removeHandler)
        {
            return Create<Unit>(o =>
            {
                Action handler = () => o.OnNext(Unit.Default);
                addHandler(handler);
                return Disposable.Create(() => removeHandler(handler));
            });
        }

        // Waits for every source to complete, then gives the last value of each, in source order.
        public static IObservable<T[]> WhenAll<T>(params IObservable<T>[] sources)
        {
            return WhenAll((IEnumerable<IObservable<T>>)sources);
        }

        public static IObservable<T[]> WhenAll<T>(this IEnumerable<IObservable<T>> sources)
        {
            return Create<T[]>(o =>
            {
                var list = sources.ToArray();
                if (list.Length == 0) { o.OnNext(new T[0]); o.OnCompleted(); return Disposable.Empty; }
                var gate = new object();
                var values = new T[list.Length];
                int remaining = list.Length;
                bool failed = false;
                var group = new CompositeDisposable();
                for (int i = 0; i < list.Length; i++)
                {
                    int index = i;
                    group.Add(list[i].Subscribe(new AnonymousObserver<T>(
                        v => { lock (gate) values[index] = v; },
                        ex => { lock (gate) { if (failed) return; failed = true; } o.OnError(ex); },
                        () =>
                        {
                            bool done;
                            lock (gate) { if (failed) return; done = --remaining == 0; }
                            if (done) { o.OnNext(values); o.OnCompleted(); }
                        })));
                }
                return group;
            });
        }

        public static IObservable<Unit> WhenAll(params IObservable<Unit>[] sources)
        {
            return WhenAll((IEnumerable<IObservable<Unit>>)sources);
        }

        public static IObservable<Unit> WhenAll(this IEnumerable<IObservable<Unit>> sources)
        {
            return WhenAll<Unit>(sources).Select(_ => Unit.Default);
        }

        public static IObservable<T> Merge<T>(params IObservable<T>[] sources)
        {
            return Merge((IEnumerable<IObservable<T>>)sources);
        }

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] seconds)
        {
            return Merge(new[] { first }.Concat(seconds));
        }

        public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources)
        {
            return Merge(sources.ToObservableSequence());
        }

        // Passes on the values of every inner observable as they come; completes when the outer and every inner have.
        public static IObservable<T> Merge<T>(this IObservable<IObservable<T>> sources)
        {
            return Create<T>(o =>
            {
                var gate = new object();
                var group = new CompositeDisposable();
                int active = 1;
                bool stopped = false;
                Action completeOne = () =>
                {
                    bool done;
                    lock (gate) { done = --active == 0 && !stopped; if (done) stopped = true; }
                    if (done) o.OnCompleted();
                };
                Action<Exception> fail = ex =>
                {
                    lock (gate) { if (stopped) return; stopped = true; }
                    o.OnError(ex);
                };
                group.Add(sources.Subscribe(new AnonymousObserver<IObservable<T>>(inner =>
                {
                    lock (gate) active++;
                    var innerSubscription = new SingleAssignmentDisposable();
                    group.Add(innerSubscription);
                    // Inner values reach the observer without holding the gate, so inner sources
                    // on different threads can call it at the same time in this stub; UniRx's
                    // Merge calls OnNext under its gate.
                    innerSubscription.Disposable = inner.Subscribe(new AnonymousObserver<T>(
                        v => { lock (gate) { if (stopped) return; } o.OnNext(v); },
                        fail,
                        () => { group.Remove(innerSubscription); completeOne(); }));
                }, fail, completeOne)));
                return group;
            });
        }

        private static IObservable<T> ToObservableSequence<T>(this IEnumerable<T> items)
        {
            return Create<T>(o =>
            {
                foreach (var item in items) o.OnNext(item);
                o.OnCompleted();
                return Disposable.Empty;
            });
        }
    }
}
