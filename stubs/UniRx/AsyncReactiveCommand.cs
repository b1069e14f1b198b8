// Stand-in for UniRx.AsyncReactiveCommand: a command that runs its asynchronous handlers on Execute and cannot run
// again (CanExecute false) until all of them have ended. Commands made over one shared property lock each other.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public class AsyncReactiveCommand : IDisposable
    {
        private readonly IReactiveProperty<bool> canExecute;
        private readonly List<Func<Unit, IObservable<Unit>>> handlers = new List<Func<Unit, IObservable<Unit>>>();
        private bool disposed;

        public AsyncReactiveCommand() : this(new ReactiveProperty<bool>(true)) { }

        public AsyncReactiveCommand(IReactiveProperty<bool> sharedCanExecuteSource)
        {
            canExecute = sharedCanExecuteSource;
        }

        public IReadOnlyReactiveProperty<bool> CanExecute { get { return canExecute; } }

        public IDisposable Execute(Unit parameter)
        {
            if (disposed || !canExecute.Value || handlers.Count == 0) return Disposable.Empty;
            canExecute.Value = false;
            var running = new List<IObservable<Unit>>();
            foreach (var handler in handlers.ToArray())
            {
                // A handler that returns null is added as it stands here, while UniRx replaces a
                // null result with an observable that yields one Unit and completes.
                try { running.Add(handler(parameter)); }
                catch
                {
                    canExecute.Value = true;
                    throw;
                }
            }
            return running.WhenAll().Finally(() => canExecute.Value = true).Subscribe();
        }

        public IDisposable Subscribe(Func<Unit, IObservable<Unit>> asyncAction)
        {
            handlers.Add(asyncAction);
            return Disposable.Create(() => handlers.Remove(asyncAction));
        }

        public void Dispose()
        {
            disposed = true;
            handlers.Clear();
        }
    }
}
