// Stand-in for UniRx.CancellationToken (UniRx's own .NET 3.5 form): tells a coroutine that its subscription was disposed.
using System;

namespace UniRx
{
    public struct CancellationToken
    {
        private readonly ICancelable source;

        public CancellationToken(ICancelable source) { this.source = source; }

        public static readonly CancellationToken None = new CancellationToken();

        public bool IsCancellationRequested { get { return source != null && source.IsDisposed; } }

        public void ThrowIfCancellationRequested()
        {
            if (IsCancellationRequested) throw new OperationCanceledException();
        }
    }
}
