// Stand-in for UniRx.Observable (part: sharing): Publish, Replay, RefCount.
using System;

namespace UniRx
{
    public static partial class Observable
    {
        public static IConnectableObservable<T> Publish<T>(this IObservable<T> source)
        {
            return new ConnectableObservable<T>(source, new Subject<T>());
        }

        // Shared through a BehaviorSubject: new observers get the latest value (the initial one before any).
        public static IConnectableObservable<T> Publish<T>(this IObservable<T> source, T initialValue)
        {
            return new ConnectableObservable<T>(source, new BehaviorSubject<T>(initialValue));
        }

        public static IConnectableObservable<T> Replay<T>(this IObservable<T> source)
        {
            return new ConnectableObservable<T>(source, new ReplaySubject<T>());
        }

        public static IConnectableObservable<T> Replay<T>(this IObservable<T> source, int bufferSize)
        {
            return new ConnectableObservable<T>(source, new ReplaySubject<T>(bufferSize));
        }

        // Connects with the first observer and disconnects when the last one leaves.
        public static IObservable<T> RefCount<T>(this IConnectableObservable<T> source)
        {
            var gate = new object();
            int count = 0;
            IDisposable connection = null;
            return Create<T>(o =>
            {
                var subscription = source.Subscribe(o);
                lock (gate)
                {
                    if (++count == 1) connection = source.Connect();
                }
                return Disposable.Create(() =>
                {
                    subscription.Dispose();
                    lock (gate)
                    {
                        if (--count == 0 && connection != null)
                        {
                            connection.Dispose();
                            connection = null;
                        }
                    }
                });
            });
        }
    }
}
