// Stand-in for UniRx.UnityUIComponentExtensions: UI component events as observables, and text bound to a stream.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button)
        {
            return Observable.Create<Unit>(o =>
            {
                UnityEngine.Events.UnityAction handler = () => o.OnNext(Unit.Default);
                button.onClick.AddListener(handler);
                return Disposable.Create(() => button.onClick.RemoveListener(handler));
            });
        }

        public static IObservable<Vector2> OnValueChangedAsObservable(this ScrollRect scrollRect)
        {
            return Observable.Create<Vector2>(o =>
            {
                UnityEngine.Events.UnityAction<Vector2> handler = o.OnNext;
                scrollRect.onValueChanged.AddListener(handler);
                return Disposable.Create(() => scrollRect.onValueChanged.RemoveListener(handler));
            });
        }

        public static IDisposable SubscribeToText(this IObservable<string> source, Text text)
        {
            return source.Subscribe(x => text.text = x);
        }

        public static IDisposable SubscribeToInteractable(this IObservable<bool> source, Selectable selectable)
        {
            return source.Subscribe(x => selectable.interactable = x);
        }
    }
}
