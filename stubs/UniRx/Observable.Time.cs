// Stand-in for UniRx.Observable (part: time): Timer, Interval, Delay, DelaySubscription, Throttle, Timeout,
// Buffer by time, Sample, ObserveOn, ObserveOnMainThread, SubscribeOn. Without a scheduler these run on
// Scheduler.MainThread, so their time is the engine's game time and they advance as frames are stepped.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public static partial class Observable
    {
        private static IScheduler TimeScheduler { get { return Scheduler.MainThread; } }

        // Runs the action every period, the first time after dueTime.
        private static IDisposable SchedulePeriodic(IScheduler scheduler, TimeSpan dueTime, TimeSpan period, Action action)
        {
            var serial = new SerialDisposable();
            Action tick = null;
            tick = () =>
            {
                action();
                if (!serial.IsDisposed) serial.Disposable = scheduler.Schedule(period, tick);
            };
            serial.Disposable = scheduler.Schedule(dueTime, tick);
            return serial;
        }

        public static IObservable<long> Timer(TimeSpan dueTime) { return Timer(dueTime, TimeScheduler); }

        public static IObservable<long> Timer(TimeSpan dueTime, IScheduler scheduler)
        {
            return Create<long>(o => scheduler.Schedule(dueTime, () => { o.OnNext(0L); o.OnCompleted(); }));
        }

        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period) { return Timer(dueTime, period, TimeScheduler); }

        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period, IScheduler scheduler)
        {
            return Create<long>(o =>
            {
                long count = 0;
                return SchedulePeriodic(scheduler, dueTime, period, () => o.OnNext(count++));
            });
        }

        public static IObservable<long> Interval(TimeSpan period) { return Timer(period, period, TimeScheduler); }
        public static IObservable<long> Interval(TimeSpan period, IScheduler scheduler) { return Timer(period, period, scheduler); }

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) { return source.Delay(dueTime, TimeScheduler); }

        // Each message (values, error, completion) is passed on dueTime later.
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler)
        {
            return Create<T>(o =>
            {
                var group = new CompositeDisposable();
                group.Add(source.Subscribe(new AnonymousObserver<T>(
                    x => group.Add(scheduler.Schedule(dueTime, () => o.OnNext(x))),
                    ex => group.Add(scheduler.Schedule(dueTime, () => o.OnError(ex))),
                    () => group.Add(scheduler.Schedule(dueTime, o.OnCompleted)))));
                return group;
            });
        }

        public static IObservable<T> DelaySubscription<T>(this IObservable<T> source, TimeSpan dueTime) { return source.DelaySubscription(dueTime, TimeScheduler); }

        public static IObservable<T> DelaySubscription<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler)
        {
            return Create<T>(o =>
            {
                var serial = new SerialDisposable();
                serial.Disposable = scheduler.Schedule(dueTime, () => serial.Disposable = source.Subscribe(o));
                return serial;
            });
        }

        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime) { return source.Throttle(dueTime, TimeScheduler); }

        // Passes a value on only when dueTime has passed without a newer one; completion passes on the waiting value.
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler)
        {
            return Create<T>(o =>
            {
                var gate = new object();
                var timer = new SerialDisposable();
                bool has = false;
                T pending = default(T);
                ulong id = 0;
                var subscription = source.Subscribe(new AnonymousObserver<T>(x =>
                {
                    ulong current;
                    lock (gate) { has = true; pending = x; current = ++id; }
                    timer.Disposable = scheduler.Schedule(dueTime, () =>
                    {
                        T value;
                        lock (gate) { if (!has || id != current) return; has = false; value = pending; }
                        o.OnNext(value);
                    });
                }, ex =>
                {
                    timer.Dispose();
                    o.OnError(ex);
                }, () =>
                {
                    timer.Dispose();
                    bool send; T value;
                    lock (gate) { send = has; value = pending; has = false; id++; }
                    if (send) o.OnNext(value);
                    o.OnCompleted();
                }));
                return new CompositeDisposable(subscription, timer);
            });
        }

        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) { return source.Timeout(dueTime, TimeScheduler); }

        // Fails with a TimeoutException when dueTime passes without a message.
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler)
        {
            return Create<T>(o =>
            {
                var gate = new object();
                var timer = new SerialDisposable();
                ulong id = 0;
                bool ended = false;
                Action arm = null;
                arm = () =>
                {
                    ulong current;
                    lock (gate) current = ++id;
                    timer.Disposable = scheduler.Schedule(dueTime, () =>
                    {
                        lock (gate) { if (ended || id != current) return; ended = true; }
                        o.OnError(new TimeoutException());
                    });
                };
                arm();
                var subscription = source.Subscribe(new AnonymousObserver<T>(x =>
                {
                    lock (gate) { if (ended) return; }
                    o.OnNext(x);
                    arm();
                }, ex =>
                {
                    lock (gate) { if (ended) return; ended = true; }
                    timer.Dispose();
                    o.OnError(ex);
                }, () =>
                {
                    lock (gate) { if (ended) return; ended = true; }
                    timer.Dispose();
                    o.OnCompleted();
                }));
                return new CompositeDisposable(subscription, timer);
            });
        }

        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan) { return source.Buffer(timeSpan, TimeScheduler); }

        // Lists of the values of each timeSpan (empty lists too); the values left are given at completion.
        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan, IScheduler scheduler)
        {
            return Create<IList<T>>(o =>
            {
                var gate = new object();
                var list = new List<T>();
                Func<List<T>> take = () => { lock (gate) { var l = list; list = new List<T>(); return l; } };
                var timer = SchedulePeriodic(scheduler, timeSpan, timeSpan, () => o.OnNext(take()));
                var subscription = source.Subscribe(new AnonymousObserver<T>(
                    x => { lock (gate) list.Add(x); },
                    ex => { timer.Dispose(); o.OnError(ex); },
                    () => { timer.Dispose(); o.OnNext(take()); o.OnCompleted(); }));
                return new CompositeDisposable(subscription, timer);
            });
        }

        // Gives the latest source value (if a new one came) each time the sampler gives a value.
        public static IObservable<T> Sample<T, T2>(this IObservable<T> source, IObservable<T2> sampler)
        {
            return Create<T>(o =>
            {
                var gate = new object();
                bool has = false;
                T latest = default(T);
                var group = new CompositeDisposable();
                group.Add(source.Subscribe(new AnonymousObserver<T>(x => { lock (gate) { latest = x; has = true; } }, o.OnError, o.OnCompleted)));
                group.Add(sampler.Subscribe(new AnonymousObserver<T2>(_ =>
                {
                    T value;
                    lock (gate) { if (!has) return; has = false; value = latest; }
                    o.OnNext(value);
                }, o.OnError, () => { })));
                return group;
            });
        }

        // Passes every message on through the scheduler, in order.
        public static IObservable<T> ObserveOn<T>(this IObservable<T> source, IScheduler scheduler)
        {
            return Create<T>(o =>
            {
                var gate = new object();
                var pending = new Queue<Action>();
                bool draining = false;
                var cancel = new BooleanDisposable();
                Action drain = null;
                drain = () =>
                {
                    while (true)
                    {
                        Action next;
                        lock (gate)
                        {
                            if (pending.Count == 0 || cancel.IsDisposed) { draining = false; return; }
                            next = pending.Dequeue();
                        }
                        next();
                    }
                };
                Action<Action> enqueue = a =>
                {
                    bool start;
                    lock (gate) { pending.Enqueue(a); start = !draining; draining = true; }
                    if (start) scheduler.Schedule(drain);
                };
                var subscription = source.Subscribe(new AnonymousObserver<T>(
                    x => enqueue(() => o.OnNext(x)),
                    ex => enqueue(() => o.OnError(ex)),
                    () => enqueue(o.OnCompleted)));
                return new CompositeDisposable(subscription, cancel);
            });
        }

        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) { return source.ObserveOn(Scheduler.MainThread); }

        public static IObservable<T> SubscribeOn<T>(this IObservable<T> source, IScheduler scheduler)
        {
            return Create<T>(o =>
            {
                var serial = new SerialDisposable();
                serial.Disposable = scheduler.Schedule(() => serial.Disposable = source.Subscribe(o));
                return serial;
            });
        }
    }
}
