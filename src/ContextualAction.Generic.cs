/*
 * Wraps a keyed action callback so that each run locks the action until the caller reports
 * completion. It can also alternate between two images, each a key, callback, icon and label. The
 * constructor installs a guarded Action, and ToggleTo must be called afterwards because it
 * snapshots the current fields as the original image. Each run picks an image through Select, and
 * OnCompleted runs Select again to adopt whichever image it now picks before clearing the lock.
 */
using UniRx;

public class ContextualAction<TKey> : ContextualAction
{
    private System.Action<IObserver<Unit>> action;

    private TogglingHelper togglingHelper;

    public ContextualAction(TKey key, System.Action<IObserver<Unit>> action, ContextualActionIcon iconKey, string label) : base(iconKey, label)
    {
        this.action = action;
        this.Key = key;
        // A call made while locked returns without touching the observer, so that observer never
        // completes; only OnCompleted clears the lock.
        this.Action = (IObserver<Unit> obv) =>
        {
            if (this.isLocked.Value)
            {
                return;
            }
            this.isLocked.Value = true;
            if (this.IsToggleable)
            {
                // Runs the selected image's callback rather than this.action, so the condition is
                // evaluated fresh on every run.
                this.togglingHelper.Select().Action(obv);
            }
            else
            {
                this.action(obv);
            }
        };
    }

    public TKey Key { get; private set; }

    public System.Action<IObserver<Unit>> Action { get; private set; }

    public bool IsToggleable { get; private set; }

    public TKey OtherKey { get; private set; }

    public override void OnCompleted()
    {
        if (this.IsToggleable)
        {
            // Select is evaluated after the work has finished, so the key, icon and label switch
            // to whichever image the condition now picks. Clearing the lock afterwards makes
            // subscribers to Locked repopulate with the new values.
            this.UpdateFromImage(this.togglingHelper.Select());
        }
        this.isLocked.Value = false;
    }

    public ContextualAction<TKey> ToggleTo(TKey KeyB, System.Action<IObserver<Unit>> ActionB, ContextualActionIcon IconB, string LabelB, System.Func<bool> EvalFunc, bool EvalMatch)
    {
        this.togglingHelper = new TogglingHelper(this, new TogglingHelper.ActionImage(KeyB, ActionB, IconB, LabelB), EvalFunc, EvalMatch);
        this.IsToggleable = true;
        this.OtherKey = KeyB;
        return this;
    }

    private void UpdateFromImage(TogglingHelper.ActionImage image)
    {
        this.action = image.Action;
        this.Key = image.Key;
        this.IconKey = image.IconKey;
        this.Label = image.Label;
    }

    private class TogglingHelper
    {
        private readonly TogglingHelper.ActionImage originalImage;

        private readonly TogglingHelper.ActionImage otherImage;

        private readonly System.Func<bool> evalFunc;

        private readonly bool evalMatch;

        public TogglingHelper(ContextualAction<TKey> contextualAction, TogglingHelper.ActionImage otherImage, System.Func<bool> func, bool match)
        {
            this.originalImage = new TogglingHelper.ActionImage(contextualAction.Key, contextualAction.action, contextualAction.IconKey, contextualAction.Label);
            this.otherImage = otherImage;
            this.evalFunc = func;
            this.evalMatch = match;
        }

        public TogglingHelper.ActionImage Select()
        {
            // With EvalMatch true, a condition returning true picks the other image and false
            // picks the original.
            return this.evalFunc() == this.evalMatch ? this.otherImage : this.originalImage;
        }

        public class ActionImage
        {
            public ActionImage(TKey key, System.Action<IObserver<Unit>> action, ContextualActionIcon iconKey, string label)
            {
                this.Key = key;
                this.Action = action;
                this.IconKey = iconKey;
                this.Label = label;
            }

            public TKey Key { get; private set; }

            public System.Action<IObserver<Unit>> Action { get; private set; }

            public ContextualActionIcon IconKey { get; private set; }

            public string Label { get; private set; }
        }
    }
}
