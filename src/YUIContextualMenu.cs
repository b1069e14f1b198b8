/*
 * Contextual menu controller. The view reports a chosen key through selectionSubject, and the
 * controller looks up the action for that key and runs it with an observer. Completion or error on
 * that observer pushes the key into keyCompletionSubject, which calls the action's OnCompleted to
 * unlock it. Actions come from a list or from a factory read lazily on first use, and the key
 * index is built once from them. Optional analytics fire when the menu becomes visible and when an
 * action is picked.
 */
using System.Linq;

using UniRx;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System.Collections.Generic;
using System;

/// <summary>
/// Defines a UI control that will open to reveal a list of actions to complete, once closed all actions can be
/// iterated through and triggered simultaneously.
/// </summary>
public class YUIContextualMenu<TKey> : FloatingBox<YUIContextualMenuView>
{
    private static readonly YLog Log = new YLog("YUIContextualMenu", YLog.Level.Warning);

    private readonly Subject<TKey> selectionSubject = new Subject<TKey>();

    private readonly Subject<TKey> keyCompletionSubject = new Subject<TKey>();

    protected string name;

    protected string source;

    protected bool shouldTrackAnalytics;

    private readonly Func<List<ContextualAction<TKey>>> actionFactory;

    private List<ContextualAction<TKey>> actions;

    private Dictionary<TKey, ContextualAction<TKey>> actionIndex;

    public YUIContextualMenu(List<ContextualAction<TKey>> actions, YUIFloatingBoxAnchor anchor) : this(anchor)
    {
        this.actions = actions;
    }

    public YUIContextualMenu(Func<List<ContextualAction<TKey>>> actionFactory, YUIFloatingBoxAnchor anchor) : this(anchor)
    {
        // A null factory is replaced by one that returns null.
        this.actionFactory = actionFactory ?? (() => null);
    }

    public YUIContextualMenu(YUIFloatingBoxAnchor anchor) : base(anchor)
    {
        Disposables.Add(keyCompletionSubject.Subscribe(key => ActionIndex[key].OnCompleted()));
        Disposables.Add(selectionSubject.Subscribe(SelectedKey =>
        {
            var action = ActionIndex[SelectedKey];

            action.Action(Observer.Create<Unit>(
                x => Log.Warning("Observed Unit emission but the sequence may not be completed."),
                exception =>
                {
                    // An error is logged and still treated as completion, so the action is
                    // unlocked.
                    Log.Error(exception.Message);
                    keyCompletionSubject.OnNext(SelectedKey);
                },
                () => keyCompletionSubject.OnNext(SelectedKey)
            ));

            // Toggleable actions keep the menu open so the switched label and icon can be seen;
            // other actions close the menu right after starting.
            if (!action.IsToggleable)
            {
                Show(false);
            }
            // If the action completed synchronously, a toggleable action's label has already been
            // switched by the time this reads it.
            TryTrackingActionSelectedAnalytics(action);
        }));
        Disposables.Add(Visible.WhereTrue().Subscribe(_ =>
        {
            if (shouldTrackAnalytics)
            {
                Analytics.TrackEvent($"{name} access", GetAnalyticsData(), true, false);
            }
        }));
    }

    public IObservable<TKey> ActionSelected
    {
        get
        {
            return selectionSubject;
        }
    }

    public IObservable<TKey> ActionCompleted
    {
        get
        {
            return keyCompletionSubject;
        }
    }

    private List<ContextualAction<TKey>> Actions
    {
        get
        {
            // The factory is called on each access until it returns a non-null list, which is then
            // kept.
            actions = actions ?? actionFactory() ?? actions;
            return actions;
        }
    }

    private Dictionary<TKey, ContextualAction<TKey>> ActionIndex
    {
        get
        {
            if (actionIndex == null)
            {
                actionIndex = new Dictionary<TKey, ContextualAction<TKey>>();
                foreach (var action in Actions)
                {
                    // Both keys of a toggleable action map to the same action, because OnCompleted
                    // may swap its Key to either one. If two actions share a key, the later one
                    // wins.
                    actionIndex[action.Key] = action;

                    if (action.IsToggleable)
                    {
                        actionIndex[action.OtherKey] = action;
                    }
                }
            }

            return actionIndex;
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        // The subjects are disposed only after base.Dispose has disposed the subscriptions and
        // hidden the view.
        selectionSubject.Dispose();
        keyCompletionSubject.Dispose();
    }

    public void EnableAnalyticsTracking(string eventName, string sourceId)
    {
        name = eventName;
        source = sourceId;

        // Calling this again with an empty value turns tracking off.
        shouldTrackAnalytics = !string.IsNullOrEmpty(eventName) && !string.IsNullOrEmpty(sourceId);
    }

    protected override YUIContextualMenuView CreateView()
    {
        return YUIContextualMenuView.Create(Actions, anchor, selectionSubject);
    }

    protected virtual void TryTrackingActionSelectedAnalytics(ContextualAction contextualAction)
    {
        if (shouldTrackAnalytics)
        {
            Analytics.TrackEvent(contextualAction.Label, GetAnalyticsData(), true, false);
        }
    }

    protected virtual Dictionary<string, object> GetAnalyticsData()
    {
        // Context joins the labels with commas; for example, labels A and B give "A,B". Reading
        // Actions here may call the factory.
        return new Dictionary<string, object>
        {
            {"Source", source},
            {"Context", string.Join(",", Actions.Select(a => a.Label).ToArray())}
        };
    }
}
