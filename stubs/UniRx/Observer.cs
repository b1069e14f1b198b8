// Stand-in for UniRx.Observer: builds observers from callbacks (an error with no handler is thrown on).
using System;

namespace UniRx
{
    public static class Observer
    {
        internal static readonly Action<Exception> Throw = ex => { throw ex; };
        internal static readonly Action Nop = () => { };

        public static IObserver<T> Create<T>(Action<T> onNext) { return new AnonymousObserver<T>(onNext, Throw, Nop); }
        public static IObserver<T> Create<T>(Action<T> onNext, Action<Exception> onError) { return new AnonymousObserver<T>(onNext, onError, Nop); }
        public static IObserver<T> Create<T>(Action<T> onNext, Action onCompleted) { return new AnonymousObserver<T>(onNext, Throw, onCompleted); }
        public static IObserver<T> Create<T>(Action<T> onNext, Action<Exception> onError, Action onCompleted) { return new AnonymousObserver<T>(onNext, onError, onCompleted); }
    }
}
