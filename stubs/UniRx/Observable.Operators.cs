// Stand-in for UniRx.Observable (part: the value operators): Select, Where, OfType, SelectMany, DistinctUntilChanged,
// Distinct, Take/Skip kinds, First/Last/Single, Do kinds, Catch, StartWith, Scan, Aggregate, Buffer by count,
// ToArray/ToList, AsObservable, AsUnitObservable, ContinueWith, Switch, Concat, Repeat, ElementAt,
// DefaultIfEmpty, ForEachAsync, AsSafeEnumerable.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UniRx
{
    public static partial class Observable
    {
        // Subscribes to source with the given onNext; errors and completion go straight on.
        private static IDisposable Relay<T, TR>(IObservable<T> source, IObserver<TR> o, Action<T> onNext)
        {
            return source.Subscribe(new AnonymousObserver<T>(onNext, o.OnError, o.OnCompleted));
        }

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
        {
            return Create<TR>(o => Relay(source, o, x =>
            {
                TR v;
                try { v = selector(x); } catch (Exception ex) { o.OnError(ex); return; }
                o.OnNext(v);
            }));
        }

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, int, TR> selector)
        {
            return Create<TR>(o =>
            {
                int index = 0;
                return Relay(source, o, x =>
                {
                    TR v;
                    try { v = selector(x, index++); } catch (Exception ex) { o.OnError(ex); return; }
                    o.OnNext(v);
                });
            });
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Create<T>(o => Relay(source, o, x =>
            {
                bool pass;
                try { pass = predicate(x); } catch (Exception ex) { o.OnError(ex); return; }
                if (pass) o.OnNext(x);
            }));
        }

        // Passes on only the values that are of type TR, as TR.
        public static IObservable<TR> OfType<T, TR>(this IObservable<T> source)
        {
            return Create<TR>(o => Relay(source, o, x =>
            {
                if (x is TR) o.OnNext((TR)(object)x);
            }));
        }

        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector)
        {
            return source.Select(selector).Merge();
        }

        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, IObservable<TR> other)
        {
            return source.Select(_ => other).Merge();
        }

        public static IObservable<TR> SelectMany<T, TC, TR>(this IObservable<T> source, Func<T, IObservable<TC>> collectionSelector,
            Func<T, TC, TR> resultSelector)
        {
            return source.SelectMany(x => collectionSelector(x).Select(c => resultSelector(x, c)));
        }

        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IEnumerable<TR>> selector)
        {
            return source.SelectMany(x => selector(x).ToObservableSequence());
        }

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source)
        {
            return source.DistinctUntilChanged(x => x);
        }

        public static IObservable<T> DistinctUntilChanged<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector)
        {
            return Create<T>(o =>
            {
                bool hasKey = false;
                TKey lastKey = default(TKey);
                var comparer = EqualityComparer<TKey>.Default;
                return Relay(source, o, x =>
                {
                    TKey key;
                    try { key = keySelector(x); } catch (Exception ex) { o.OnError(ex); return; }
                    if (hasKey && comparer.Equals(lastKey, key)) return;
                    hasKey = true;
                    lastKey = key;
                    o.OnNext(x);
                });
            });
        }

        public static IObservable<T> Distinct<T>(this IObservable<T> source)
        {
            return Create<T>(o =>
            {
                var seen = new HashSet<T>();
                return Relay(source, o, x => { if (seen.Add(x)) o.OnNext(x); });
            });
        }

        public static IObservable<T> Take<T>(this IObservable<T> source, int count)
        {
            if (count < 0) throw new ArgumentOutOfRangeException("count");
            if (count == 0) return Empty<T>();
            return Create<T>(o =>
            {
                int left = count;
                return Relay(source, o, x =>
                {
                    if (left <= 0) return;
                    left--;
                    o.OnNext(x);
                    if (left == 0) o.OnCompleted();
                });
            });
        }

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Create<T>(o => Relay(source, o, x =>
            {
                bool pass;
                try { pass = predicate(x); } catch (Exception ex) { o.OnError(ex); return; }
                if (pass) o.OnNext(x); else o.OnCompleted();
            }));
        }

        /// <summary>
        /// TakeUntil is internal in this stub; in UniRx it is a public extension method.
        /// </summary>
        internal static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other)
        {
            return Create<T>(o =>
            {
                var group = new CompositeDisposable();
                group.Add(other.Subscribe(new AnonymousObserver<TOther>(_ => o.OnCompleted(), o.OnError, () => { })));
                group.Add(source.Subscribe(o));
                return group;
            });
        }

        /// <summary>
        /// A negative count is not checked in this stub and lets every value through; UniRx throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count)
        {
            return Create<T>(o =>
            {
                int left = count;
                return Relay(source, o, x => { if (left > 0) left--; else o.OnNext(x); });
            });
        }

        public static IObservable<T> SkipWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Create<T>(o =>
            {
                bool passing = false;
                return Relay(source, o, x =>
                {
                    if (!passing)
                    {
                        try { passing = !predicate(x); } catch (Exception ex) { o.OnError(ex); return; }
                    }
                    if (passing) o.OnNext(x);
                });
            });
        }

        public static IObservable<T> First<T>(this IObservable<T> source) { return source.FirstCore(x => true, false); }
        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) { return source.FirstCore(predicate, false); }
        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source) { return source.FirstCore(x => true, true); }
        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source, Func<T, bool> predicate) { return source.FirstCore(predicate, true); }

        private static IObservable<T> FirstCore<T>(this IObservable<T> source, Func<T, bool> predicate, bool useDefault)
        {
            return Create<T>(o => source.Subscribe(new AnonymousObserver<T>(x =>
            {
                bool pass;
                try { pass = predicate(x); } catch (Exception ex) { o.OnError(ex); return; }
                if (!pass) return;
                o.OnNext(x);
                o.OnCompleted();
            }, o.OnError, () =>
            {
                if (useDefault) { o.OnNext(default(T)); o.OnCompleted(); }
                else o.OnError(new InvalidOperationException("sequence is empty"));
            })));
        }

        public static IObservable<T> Last<T>(this IObservable<T> source) { return source.LastCore(x => true, false, false); }
        public static IObservable<T> Last<T>(this IObservable<T> source, Func<T, bool> predicate) { return source.LastCore(predicate, false, false); }
        public static IObservable<T> LastOrDefault<T>(this IObservable<T> source) { return source.LastCore(x => true, true, false); }
        public static IObservable<T> LastOrDefault<T>(this IObservable<T> source, Func<T, bool> predicate) { return source.LastCore(predicate, true, false); }
        public static IObservable<T> Single<T>(this IObservable<T> source) { return source.LastCore(x => true, false, true); }
        public static IObservable<T> Single<T>(this IObservable<T> source, Func<T, bool> predicate) { return source.LastCore(predicate, false, true); }

        private static IObservable<T> LastCore<T>(this IObservable<T> source, Func<T, bool> predicate, bool useDefault, bool single)
        {
            return Create<T>(o =>
            {
                bool has = false;
                T last = default(T);
                return source.Subscribe(new AnonymousObserver<T>(x =>
                {
                    bool pass;
                    try { pass = predicate(x); } catch (Exception ex) { o.OnError(ex); return; }
                    if (!pass) return;
                    if (single && has) { o.OnError(new InvalidOperationException("sequence contains more than one element")); return; }
                    has = true;
                    last = x;
                }, o.OnError, () =>
                {
                    if (has) { o.OnNext(last); o.OnCompleted(); }
                    else if (useDefault) { o.OnNext(default(T)); o.OnCompleted(); }
                    else o.OnError(new InvalidOperationException("sequence is empty"));
                }));
            });
        }

        public static IObservable<T> ElementAt<T>(this IObservable<T> source, int index)
        {
            return source.Skip(index).First();
        }

        public static IObservable<T> DefaultIfEmpty<T>(this IObservable<T> source, T defaultValue)
        {
            return Create<T>(o =>
            {
                bool has = false;
                return source.Subscribe(new AnonymousObserver<T>(x => { has = true; o.OnNext(x); }, o.OnError, () =>
                {
                    if (!has) o.OnNext(defaultValue);
                    o.OnCompleted();
                }));
            });
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Do(onNext, null, null);
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        {
            return source.Do(onNext, onError, null);
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
        {
            return source.Do(onNext, null, onCompleted);
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return Create<T>(o => source.Subscribe(new AnonymousObserver<T>(x =>
            {
                if (onNext != null)
                {
                    try { onNext(x); } catch (Exception ex) { o.OnError(ex); return; }
                }
                o.OnNext(x);
            }, ex =>
            {
                if (onError != null)
                {
                    try { onError(ex); } catch (Exception ex2) { o.OnError(ex2); return; }
                }
                o.OnError(ex);
            }, () =>
            {
                if (onCompleted != null)
                {
                    try { onCompleted(); } catch (Exception ex) { o.OnError(ex); return; }
                }
                o.OnCompleted();
            })));
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, IObserver<T> observer)
        {
            return source.Do(observer.OnNext, observer.OnError, observer.OnCompleted);
        }

        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError) { return source.Do(null, onError, null); }
        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) { return source.Do(null, null, onCompleted); }

        // Runs the action when the source ends with an error or completion.
        public static IObservable<T> DoOnTerminate<T>(this IObservable<T> source, Action onTerminate)
        {
            return source.Do(null, _ => onTerminate(), onTerminate);
        }

        public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> source, Action onSubscribe)
        {
            return Create<T>(o =>
            {
                try { onSubscribe(); } catch (Exception ex) { o.OnError(ex); return Disposable.Empty; }
                return source.Subscribe(o);
            });
        }

        // Runs the action when the subscription is disposed before the source ended.
        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel)
        {
            return Create<T>(o =>
            {
                bool ended = false;
                var subscription = source.Subscribe(new AnonymousObserver<T>(o.OnNext,
                    ex => { ended = true; o.OnError(ex); },
                    () => { ended = true; o.OnCompleted(); }));
                return Disposable.Create(() =>
                {
                    subscription.Dispose();
                    if (!ended) onCancel();
                });
            });
        }

        /// <summary>
        /// Internal in this stub, and the action runs only on dispose or on a failed subscribe;
        /// UniRx's public Finally also runs it after passing on the source's OnError or
        /// OnCompleted.
        /// </summary>
        internal static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction)
        {
            return Create<T>(o =>
            {
                IDisposable subscription;
                try { subscription = source.Subscribe(o); }
                catch { finallyAction(); throw; }
                return Disposable.Create(() => { try { subscription.Dispose(); } finally { finallyAction(); } });
            });
        }

        // On an error of the given type, continues with the handler's observable.
        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler)
            where TException : Exception
        {
            return Create<T>(o =>
            {
                var serial = new SerialDisposable();
                serial.Disposable = source.Subscribe(new AnonymousObserver<T>(o.OnNext, ex =>
                {
                    var typed = ex as TException;
                    if (typed == null) { o.OnError(ex); return; }
                    IObservable<T> next;
                    try { next = errorHandler(typed); } catch (Exception ex2) { o.OnError(ex2); return; }
                    serial.Disposable = next.Subscribe(o);
                }, o.OnCompleted));
                return serial;
            });
        }

        // On an error, runs the handler and completes.
        public static IObservable<T> CatchIgnore<T>(this IObservable<T> source)
        {
            return source.Catch<T, Exception>(_ => Empty<T>());
        }

        public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction)
            where TException : Exception
        {
            return source.Catch<T, TException>(ex => { errorAction(ex); return Empty<T>(); });
        }

        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value)
        {
            return Create<T>(o =>
            {
                o.OnNext(value);
                return source.Subscribe(o);
            });
        }

        public static IObservable<TAccumulate> Scan<T, TAccumulate>(this IObservable<T> source, TAccumulate seed, Func<TAccumulate, T, TAccumulate> accumulator)
        {
            return Create<TAccumulate>(o =>
            {
                var acc = seed;
                return Relay(source, o, x =>
                {
                    try { acc = accumulator(acc, x); } catch (Exception ex) { o.OnError(ex); return; }
                    o.OnNext(acc);
                });
            });
        }

        public static IObservable<TAccumulate> Aggregate<T, TAccumulate>(this IObservable<T> source, TAccumulate seed, Func<TAccumulate, T, TAccumulate> accumulator)
        {
            return source.Scan(seed, accumulator).StartWith(seed).Last();
        }

        // Lists of count values, a new list every skip values.
        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, int count) { return source.Buffer(count, count); }

        /// <summary>
        /// Neither count nor skip is checked in this stub, so a skip of zero fails on the first
        /// value with a DivideByZeroException; UniRx throws ArgumentOutOfRangeException at the call
        /// for a count or skip below one.
        /// </summary>
        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, int count, int skip)
        {
            return Create<IList<T>>(o =>
            {
                var windows = new List<List<T>>();
                int index = 0;
                return source.Subscribe(new AnonymousObserver<T>(x =>
                {
                    if (index++ % skip == 0) windows.Add(new List<T>(count));
                    foreach (var w in windows) w.Add(x);
                    while (windows.Count > 0 && windows[0].Count >= count)
                    {
                        var full = windows[0];
                        windows.RemoveAt(0);
                        o.OnNext(full);
                    }
                }, o.OnError, () =>
                {
                    foreach (var w in windows) if (w.Count > 0) o.OnNext(w);
                    o.OnCompleted();
                }));
            });
        }

        public static IObservable<T[]> ToArray<T>(this IObservable<T> source)
        {
            return source.ToList().Select(l => l.ToArray());
        }

        public static IObservable<IList<T>> ToList<T>(this IObservable<T> source)
        {
            return Create<IList<T>>(o =>
            {
                var list = new List<T>();
                return source.Subscribe(new AnonymousObserver<T>(list.Add, o.OnError, () => { o.OnNext(list); o.OnCompleted(); }));
            });
        }

        public static IObservable<T> AsObservable<T>(this IObservable<T> source)
        {
            return Create<T>(o => source.Subscribe(o));
        }

        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source)
        {
            return source.Select(_ => Unit.Default);
        }

        // One Unit when the source completes, its values dropped.
        public static IObservable<Unit> AsSingleUnitObservable<T>(this IObservable<T> source)
        {
            return Create<Unit>(o => source.Subscribe(new AnonymousObserver<T>(_ => { }, o.OnError, () =>
            {
                o.OnNext(Unit.Default);
                o.OnCompleted();
            })));
        }

        // When the source completes, continues with the observable made from its last value
        // (completes without one if the source gave none).
        public static IObservable<TR> ContinueWith<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector)
        {
            return Create<TR>(o =>
            {
                // The source's subscription is held in place before it is made, so a source that completes while it is
                // subscribed (Return) hands over to the continuation without the continuation being disposed after.
                var serial = new SerialDisposable();
                var first = new SingleAssignmentDisposable();
                serial.Disposable = first;
                bool has = false;
                T last = default(T);
                first.Disposable = source.Subscribe(new AnonymousObserver<T>(x => { has = true; last = x; }, o.OnError, () =>
                {
                    if (!has) { o.OnCompleted(); return; }
                    IObservable<TR> next;
                    try { next = selector(last); } catch (Exception ex) { o.OnError(ex); return; }
                    serial.Disposable = next.Subscribe(o);
                }));
                return serial;
            });
        }

        public static IObservable<TR> ContinueWith<T, TR>(this IObservable<T> source, IObservable<TR> other)
        {
            return source.ContinueWith(_ => other);
        }

        // Follows the latest inner observable only.
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources)
        {
            return Create<T>(o =>
            {
                var gate = new object();
                var inner = new SerialDisposable();
                bool outerDone = false, hasInner = false;
                long latest = 0;
                var outer = sources.Subscribe(new AnonymousObserver<IObservable<T>>(next =>
                {
                    long id;
                    lock (gate) { id = ++latest; hasInner = true; }
                    inner.Disposable = null;
                    var d = new SingleAssignmentDisposable();
                    inner.Disposable = d;
                    d.Disposable = next.Subscribe(new AnonymousObserver<T>(
                        v => { lock (gate) { if (id != latest) return; } o.OnNext(v); },
                        ex => { lock (gate) { if (id != latest) return; } o.OnError(ex); },
                        () =>
                        {
                            bool done;
                            lock (gate) { if (id != latest) return; hasInner = false; done = outerDone; }
                            if (done) o.OnCompleted();
                        }));
                }, o.OnError, () =>
                {
                    bool done;
                    lock (gate) { outerDone = true; done = !hasInner; }
                    if (done) o.OnCompleted();
                }));
                return new CompositeDisposable(outer, inner);
            });
        }

        public static IObservable<T> Concat<T>(this IObservable<T> first, params IObservable<T>[] seconds)
        {
            return new[] { first }.Concat(seconds).Concat();
        }

        // Subscribes to each source after the one before completed.
        public static IObservable<T> Concat<T>(this IEnumerable<IObservable<T>> sources)
        {
            return Create<T>(o =>
            {
                var e = sources.GetEnumerator();
                var serial = new SerialDisposable();
                bool disposed = false;
                Action next = null;
                next = () =>
                {
                    if (disposed) return;
                    if (!e.MoveNext()) { o.OnCompleted(); return; }
                    serial.Disposable = e.Current.Subscribe(new AnonymousObserver<T>(o.OnNext, o.OnError, () => next()));
                };
                next();
                return Disposable.Create(() => { disposed = true; serial.Dispose(); e.Dispose(); });
            });
        }

        // Subscribes again each time the source completes.
        public static IObservable<T> Repeat<T>(this IObservable<T> source)
        {
            return Create<T>(o =>
            {
                var serial = new SerialDisposable();
                bool disposed = false;
                Action subscribe = null;
                subscribe = () =>
                {
                    if (disposed) return;
                    serial.Disposable = source.Subscribe(new AnonymousObserver<T>(o.OnNext, o.OnError, () => subscribe()));
                };
                subscribe();
                return Disposable.Create(() => { disposed = true; serial.Dispose(); });
            });
        }

        // The items, enumerated through an iterator that hides the collection behind them.
        public static IEnumerable<T> AsSafeEnumerable<T>(this IEnumerable<T> source)
        {
            foreach (var item in source) yield return item;
        }

        // Runs the action on each value; one Unit when the source completes.
        public static IObservable<Unit> ForEachAsync<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Do(onNext).AsSingleUnitObservable();
        }
    }
}
