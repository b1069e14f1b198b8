// Stand-in for UniRx.ObservableYieldInstruction<T>: what ToYieldInstruction gives; a coroutine yielding it waits
// until the observable ends, then reads Result (the last value) or Error. With throwOnError, the error is thrown
// from the waiting coroutine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    public class ObservableYieldInstruction<T> : IEnumerator<T>
    {
        private readonly IDisposable subscription;
        private readonly bool throwOnError;
        private volatile bool done;
        private bool hasResult;
        private T result;
        private Exception error;

        public ObservableYieldInstruction(IObservable<T> source, bool throwOnError)
        {
            this.throwOnError = throwOnError;
            subscription = source.Subscribe(new AnonymousObserver<T>(
                x => { hasResult = true; result = x; },
                ex => { error = ex; done = true; },
                () => done = true));
        }

        public bool IsDone { get { return done; } }
        public bool HasResult { get { return hasResult; } }
        public bool HasError { get { return error != null; } }
        public bool IsCanceled { get { return !done && canceled; } }
        public Exception Error { get { return error; } }

        public T Result
        {
            get
            {
                // This stub throws when Result is read before the observable has ended, unlike
                // UniRx, which returns the last value received so far.
                if (!done) throw new InvalidOperationException("the observable has not ended");
                return result;
            }
        }

        private bool canceled;

        T IEnumerator<T>.Current { get { return default(T); } }
        object IEnumerator.Current { get { return null; } }

        public bool MoveNext()
        {
            if (!done && !canceled) return true;
            if (throwOnError && error != null) throw error;
            return false;
        }

        public void Reset() { throw new NotSupportedException(); }

        public void Dispose()
        {
            canceled = true;
            subscription.Dispose();
        }
    }
}
