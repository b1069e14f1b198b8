// Stand-in for UniRx.Operators.CreateObservable<T>: the observable behind Observable.Create. Each subscription gets an observer
// that passes on no message after an error or completion (and then disposes the subscription) or after Dispose.
using System;
using System.Threading;

namespace UniRx.Operators
{
    public sealed class CreateObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> subscribe;

        public CreateObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer == null) throw new ArgumentNullException("observer");
            var sink = new Sink(observer);
            sink.SetUpstream(subscribe(sink));
            return sink;
        }

        private sealed class Sink : IObserver<T>, IDisposable
        {
            private IObserver<T> downstream;
            private IDisposable upstream;
            private int stopped;

            public Sink(IObserver<T> downstream) { this.downstream = downstream; }

            public void SetUpstream(IDisposable d)
            {
                if (d == null) return;
                // a finished or disposed sink has put the marker there already: dispose the late subscription
                if (Interlocked.CompareExchange(ref upstream, d, null) != null) d.Dispose();
            }

            public void OnNext(T value) { if (stopped == 0) downstream.OnNext(value); }

            public void OnError(Exception error)
            {
                if (Interlocked.Exchange(ref stopped, 1) != 0) return;
                try { downstream.OnError(error); } finally { DisposeUpstream(); }
            }

            public void OnCompleted()
            {
                if (Interlocked.Exchange(ref stopped, 1) != 0) return;
                try { downstream.OnCompleted(); } finally { DisposeUpstream(); }
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref stopped, 1);
                DisposeUpstream();
            }

            private void DisposeUpstream()
            {
                var d = Interlocked.Exchange(ref upstream, DisposedMarker.Instance);
                if (d != null && d != DisposedMarker.Instance) d.Dispose();
            }
        }

        private sealed class DisposedMarker : IDisposable
        {
            public static readonly DisposedMarker Instance = new DisposedMarker();
            public void Dispose() { }
        }
    }
}
