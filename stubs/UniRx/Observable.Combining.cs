// Stand-in for UniRx.Observable (part: combining): CombineLatest (2 to 7 sources, or a list), WithLatestFrom, Zip.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UniRx
{
    public static partial class Observable
    {
        // Once every source has given a value, gives the latest values of all on each new value of any.
        // Completes when all sources have completed; the first error ends it.
        private static IObservable<object[]> CombineLatestCore(IObservable<object>[] sources)
        {
            return Create<object[]>(o =>
            {
                int n = sources.Length;
                if (n == 0) { o.OnCompleted(); return Disposable.Empty; }
                var gate = new object();
                var values = new object[n];
                var has = new bool[n];
                int hasCount = 0, doneCount = 0;
                bool stopped = false;
                var group = new CompositeDisposable();
                for (int i = 0; i < n; i++)
                {
                    int index = i;
                    group.Add(sources[i].Subscribe(new AnonymousObserver<object>(v =>
                    {
                        object[] snapshot = null;
                        lock (gate)
                        {
                            if (stopped) return;
                            values[index] = v;
                            if (!has[index]) { has[index] = true; hasCount++; }
                            if (hasCount == n) snapshot = (object[])values.Clone();
                        }
                        // Passed on after the lock is released, so sources on different threads
                        // can call the observer at the same time in this stub; UniRx's
                        // CombineLatest calls OnNext while still holding its gate.
                        if (snapshot != null) o.OnNext(snapshot);
                    }, ex =>
                    {
                        lock (gate) { if (stopped) return; stopped = true; }
                        o.OnError(ex);
                    }, () =>
                    {
                        bool done;
                        lock (gate) { if (stopped) return; done = ++doneCount == n; if (done) stopped = true; }
                        if (done) o.OnCompleted();
                    })));
                }
                return group;
            });
        }

        private static IObservable<object> Boxed<T>(IObservable<T> source) { return source.Select(x => (object)x); }

        public static IObservable<IList<T>> CombineLatest<T>(params IObservable<T>[] sources)
        {
            return CombineLatest((IEnumerable<IObservable<T>>)sources);
        }

        public static IObservable<IList<T>> CombineLatest<T>(this IEnumerable<IObservable<T>> sources)
        {
            return Defer(() => CombineLatestCore(sources.Select(s => Boxed(s)).ToArray())
                .Select(values => (IList<T>)values.Cast<T>().ToList()));
        }

        public static IObservable<TR> CombineLatest<T1, T2, TR>(this IObservable<T1> source1, IObservable<T2> source2, Func<T1, T2, TR> resultSelector)
        {
            return CombineLatestCore(new[] { Boxed(source1), Boxed(source2) }).Select(v => resultSelector((T1)v[0], (T2)v[1]));
        }

        public static IObservable<TR> CombineLatest<T1, T2, T3, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3, CombineLatestFunc<T1, T2, T3, TR> resultSelector)
        {
            return CombineLatestCore(new[] { Boxed(source1), Boxed(source2), Boxed(source3) }).Select(v => resultSelector((T1)v[0], (T2)v[1], (T3)v[2]));
        }

        public static IObservable<TR> CombineLatest<T1, T2, T3, T4, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3, IObservable<T4> source4, CombineLatestFunc<T1, T2, T3, T4, TR> resultSelector)
        {
            return CombineLatestCore(new[] { Boxed(source1), Boxed(source2), Boxed(source3), Boxed(source4) }).Select(v => resultSelector((T1)v[0], (T2)v[1], (T3)v[2], (T4)v[3]));
        }

        public static IObservable<TR> CombineLatest<T1, T2, T3, T4, T5, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3, IObservable<T4> source4, IObservable<T5> source5, CombineLatestFunc<T1, T2, T3, T4, T5, TR> resultSelector)
        {
            return CombineLatestCore(new[] { Boxed(source1), Boxed(source2), Boxed(source3), Boxed(source4), Boxed(source5) }).Select(v => resultSelector((T1)v[0], (T2)v[1], (T3)v[2], (T4)v[3], (T5)v[4]));
        }

        public static IObservable<TR> CombineLatest<T1, T2, T3, T4, T5, T6, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3, IObservable<T4> source4, IObservable<T5> source5, IObservable<T6> source6, CombineLatestFunc<T1, T2, T3, T4, T5, T6, TR> resultSelector)
        {
            return CombineLatestCore(new[] { Boxed(source1), Boxed(source2), Boxed(source3), Boxed(source4), Boxed(source5), Boxed(source6) }).Select(v => resultSelector((T1)v[0], (T2)v[1], (T3)v[2], (T4)v[3], (T5)v[4], (T6)v[5]));
        }

        public static IObservable<TR> CombineLatest<T1, T2, T3, T4, T5, T6, T7, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3, IObservable<T4> source4, IObservable<T5> source5, IObservable<T6> source6, IObservable<T7> source7, CombineLatestFunc<T1, T2, T3, T4, T5, T6, T7, TR> resultSelector)
        {
            return CombineLatestCore(new[] { Boxed(source1), Boxed(source2), Boxed(source3), Boxed(source4), Boxed(source5), Boxed(source6), Boxed(source7) }).Select(v => resultSelector((T1)v[0], (T2)v[1], (T3)v[2], (T4)v[3], (T5)v[4], (T6)v[5], (T7)v[6]));
        }

        // Gives the selector's result for each source value once the other has given a value.
        public static IObservable<TR> WithLatestFrom<T, TOther, TR>(this IObservable<T> source, IObservable<TOther> other, Func<T, TOther, TR> resultSelector)
        {
            return Create<TR>(o =>
            {
                var gate = new object();
                bool hasOther = false;
                TOther latest = default(TOther);
                var group = new CompositeDisposable();
                group.Add(other.Subscribe(new AnonymousObserver<TOther>(v => { lock (gate) { latest = v; hasOther = true; } }, o.OnError, () => { })));
                group.Add(source.Subscribe(new AnonymousObserver<T>(x =>
                {
                    TOther current;
                    lock (gate) { if (!hasOther) return; current = latest; }
                    TR result;
                    try { result = resultSelector(x, current); } catch (Exception ex) { o.OnError(ex); return; }
                    o.OnNext(result);
                }, o.OnError, o.OnCompleted)));
                return group;
            });
        }

        // Pairs the n-th values of both sources; completes when one source has completed and has no value waiting.
        public static IObservable<TR> Zip<TLeft, TRight, TR>(this IObservable<TLeft> left, IObservable<TRight> right, Func<TLeft, TRight, TR> selector)
        {
            return Create<TR>(o =>
            {
                var gate = new object();
                var lq = new Queue<TLeft>();
                var rq = new Queue<TRight>();
                bool lDone = false, rDone = false, stopped = false;
                Action drain = () =>
                {
                    while (true)
                    {
                        TLeft l; TRight r; bool complete = false;
                        lock (gate)
                        {
                            if (stopped) return;
                            if (lq.Count > 0 && rq.Count > 0) { l = lq.Dequeue(); r = rq.Dequeue(); }
                            else
                            {
                                if ((lDone && lq.Count == 0) || (rDone && rq.Count == 0)) { stopped = true; complete = true; }
                                l = default(TLeft); r = default(TRight);
                                if (!complete) return;
                            }
                        }
                        if (complete) { o.OnCompleted(); return; }
                        TR result;
                        try { result = selector(l, r); } catch (Exception ex) { o.OnError(ex); return; }
                        o.OnNext(result);
                    }
                };
                Action<Exception> fail = ex => { lock (gate) { if (stopped) return; stopped = true; } o.OnError(ex); };
                var group = new CompositeDisposable();
                group.Add(left.Subscribe(new AnonymousObserver<TLeft>(v => { lock (gate) lq.Enqueue(v); drain(); }, fail, () => { lock (gate) lDone = true; drain(); })));
                group.Add(right.Subscribe(new AnonymousObserver<TRight>(v => { lock (gate) rq.Enqueue(v); drain(); }, fail, () => { lock (gate) rDone = true; drain(); })));
                return group;
            });
        }
    }
}
