// Stand-in for UniRx.AsyncReactiveCommandExtensions: BindToOnClick runs a command from a button's clicks and keeps
// the button interactable only while the command can run.
using System;
using UnityEngine.UI;

namespace UniRx
{
    public static class AsyncReactiveCommandExtensions
    {
        public static IDisposable BindToOnClick(this AsyncReactiveCommand command, Button button, Func<Unit, IObservable<Unit>> asyncOnClick)
        {
            var interactable = command.CanExecute.SubscribeToInteractable(button);
            var clicks = button.OnClickAsObservable().Subscribe(_ => command.Execute(Unit.Default));
            var handler = command.Subscribe(asyncOnClick);
            return new CompositeDisposable(interactable, clicks, handler);
        }

        public static IDisposable BindToOnClick(this Button button, IReactiveProperty<bool> sharedCanExecuteSource, Func<Unit, IObservable<Unit>> asyncOnClick)
        {
            return new AsyncReactiveCommand(sharedCanExecuteSource).BindToOnClick(button, asyncOnClick);
        }
    }
}
