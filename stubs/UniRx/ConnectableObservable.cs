// Part of the UniRx stand-in: the IConnectableObservable behind Publish and Replay. Observers subscribe to the
// subject; Connect subscribes the subject to the source once (until that connection is disposed).
using System;

namespace UniRx
{
    internal sealed class ConnectableObservable<T> : IConnectableObservable<T>
    {
        private readonly IObservable<T> source;
        private readonly ISubject<T> subject;
        private readonly object gate = new object();
        private IDisposable connection;

        public ConnectableObservable(IObservable<T> source, ISubject<T> subject)
        {
            this.source = source;
            this.subject = subject;
        }

        public IDisposable Connect()
        {
            lock (gate)
            {
                if (connection != null) return connection;
                var inner = new SingleAssignmentDisposable();
                IDisposable current = null;
                current = Disposable.Create(() =>
                {
                    inner.Dispose();
                    lock (gate) { if (connection == current) connection = null; }
                });
                connection = current;
                inner.Disposable = source.Subscribe(subject);
                return current;
            }
        }

        public IDisposable Subscribe(IObserver<T> observer) { return subject.Subscribe(observer); }
    }
}
