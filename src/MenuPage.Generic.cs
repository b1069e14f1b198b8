/*
 * Gives each page type T its own singleton Instance and its own visibility stream, because static
 * fields are separate for each closed generic type. Awake registers the instance and OnDestroy
 * unregisters it. CreateInstance either builds the page through MenuManager or re-enables the
 * canvas of the existing page. IsFocused and IsTopmost ask MenuManager whether this page type is
 * on top.
 */
using System;
using UniRx;
using UnityEngine;
using Zenject;

public abstract class MenuPage<T> : MenuPage where T : MenuPage<T>
{
    /// <summary>
    /// The BehaviorSubject replays its latest value to new subscribers, so Visible always has a
    /// current answer, starting at false.
    /// </summary>
    static readonly BehaviorSubject<bool> visible = new BehaviorSubject<bool>(false);
    public static readonly ReadOnlyReactiveProperty<bool> Visible = new ReadOnlyReactiveProperty<bool>(visible);

    protected MenuPage()
        : base(visible)
    { }

    public static T Instance { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        RegisterSingleton();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        UnregisterSingleton();
    }

    void RegisterSingleton()
    {
        if (Instance != null)
        {
            // A second instance is destroyed and the first one is kept.
            Debug.LogError("Trying to register another " + typeof(T) + ", destroying the new instance gameobject. The existing instance is " + Instance, Instance);
            Destroy(gameObject);
            return;
        }

        Instance = this as T;
    }

    void UnregisterSingleton()
    {
        // A duplicate destroyed by RegisterSingleton reaches here with another page still
        // registered, and leaves that registration untouched.
        if (Instance == this)
        {
            Instance = null;
        }

        else if (Instance == null)
        {
            Debug.LogError("UnregisterSingleton" + " called for " + typeof(T) + ", instance unregistered already");
        }
    }

    protected static T CreateInstance(Action<DiContainer> installMethod = null)
    {
        if(Instance == null)
        {
            // Instance is set by the new page's Awake through RegisterSingleton, which is why the
            // method returns Instance rather than the local variable.
            T instance = SingletonBehaviour<MenuManager>.Instance.Instantiate<T>(installMethod);

            if(installMethod != null && instance.DestroyWhenClosed == false)
            {
                // Pages built with an install method must be destroyed on close, so this requires
                // DestroyWhenClosed.
                throw new InvalidOperationException("DestroyWhenClosed must be true when using MenuPage DI");
            }
        }
        else
        {
            // An existing page may have had its canvas disabled by CloseFinished, so it is
            // switched back on for reuse.
            Instance.ToggleCanvas(true);
        }
        return Instance;
    }

    /// <summary>
    /// Whether a page of type T is the topmost stacked page: the current answer on subscribing, then
    /// each change as pages open and close through the MenuManager.
    /// </summary>
    public static IObservable<bool> IsFocused
    {
        get
        {
            // Each subscriber gets its own event handlers on the MenuManager found at subscription
            // time, and disposing the subscription removes them.
            return Observable.Create<bool>(observer =>
            {
                var menuManager = SingletonBehaviour<MenuManager>.Instance;
                Action<MenuPage> changed = _ => observer.OnNext(IsTopmost());
                menuManager.MenuOpened += changed;
                menuManager.MenuClosed += changed;
                observer.OnNext(IsTopmost());
                return UniRx.Disposable.Create(() =>
                {
                    menuManager.MenuOpened -= changed;
                    menuManager.MenuClosed -= changed;
                });
            }).DistinctUntilChanged();
        }
    }

    public static bool IsTopmost()
    {
        return Instance != null && SingletonBehaviour<MenuManager>.Instance.TopmostPageTypeMatches(Instance);
    }
}
