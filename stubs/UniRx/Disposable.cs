// Stand-in for UniRx.Disposable: Create (runs an action once on Dispose) and Empty.
using System;
using System.Threading;

namespace UniRx
{
    public static class Disposable
    {
        public static readonly IDisposable Empty = new EmptyDisposable();

        public static IDisposable Create(Action disposeAction)
        {
            return new ActionDisposable(disposeAction);
        }

        private sealed class EmptyDisposable : IDisposable
        {
            public void Dispose() { }
        }

        private sealed class ActionDisposable : ICancelable
        {
            private Action action;
            public ActionDisposable(Action action) { this.action = action; }
            public bool IsDisposed { get { return action == null; } }
            public void Dispose()
            {
                var a = Interlocked.Exchange(ref action, null);
                if (a != null) a();
            }
        }
    }
}
