// Part of the UniRx stand-in: an observer from three callbacks that stops after the first error or completion.
using System;
using System.Threading;

namespace UniRx
{
    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        private readonly Action<T> onNext;
        private readonly Action<Exception> onError;
        private readonly Action onCompleted;
        private int stopped;

        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext ?? (_ => { });
            this.onError = onError ?? Observer.Throw;
            this.onCompleted = onCompleted ?? Observer.Nop;
        }

        public void OnNext(T value) { if (stopped == 0) onNext(value); }
        public void OnError(Exception error) { if (Interlocked.Exchange(ref stopped, 1) == 0) onError(error); }
        public void OnCompleted() { if (Interlocked.Exchange(ref stopped, 1) == 0) onCompleted(); }
    }
}
