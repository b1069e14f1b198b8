/*
 * Base for menu actions, holding the displayed icon and label and a lock flag that subclasses set
 * while an action runs.
 */
using UniRx;

using System;

public abstract class ContextualAction
{
    protected readonly ReactiveProperty<bool> isLocked = new ReactiveProperty<bool>();

    protected ContextualAction(ContextualActionIcon IconB, string LabelB)
    {
        this.IconKey = IconB;
        this.Label = LabelB;
    }

    public ContextualActionIcon IconKey { get; protected set; }

    public string Label { get; protected set; }

    /// <summary>
    /// Subscribers also receive the current value as soon as they subscribe.
    /// </summary>
    public IObservable<bool> Locked
    {
        get
        {
            return this.isLocked;
        }
    }

    public abstract void OnCompleted();
}
