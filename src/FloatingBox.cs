using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System;
using System.Linq;

/// <summary>
/// An abstraction-only class that wraps <see cref="YUIFloatingBoxView"/> and centralizes instantiation logic. It exists to
/// model the type of the view it instantiates, prevent unnecessary nesting of controls, and facilitate dependency
/// injection.
/// </summary>
public abstract class FloatingBox<T> : IDisposable where T : YUIFloatingBoxView
{
    /// <summary>
    /// Stores all disposables so that they can be dumped appropriately.
    /// </summary>
    protected readonly CompositeDisposable Disposables = new CompositeDisposable();

    /// <summary>
    /// Tells whether this floating box is active, could be <code>true</code> or <code>false</code>.
    /// </summary>
    private readonly ReactiveProperty<bool> isVisible = new ReactiveProperty<bool>();

    /// <summary>
    /// Holds the actual instance of <typeparamref name="T"/>.
    /// </summary>
    protected T view;

    /// <summary>
    /// This floating box may create a modal to dismiss itself when clicking outside it. This is the actual modal instance.
    /// </summary>
    protected YUIModal modal;

    /// <summary>
    /// A container that holds the target this floating box will focus on as well as positioning, sizing, offset, arrow
    /// size parameters.
    /// </summary>
    protected YUIFloatingBoxAnchor anchor;

    private bool doesUseModal;

    protected FloatingBox(YUIFloatingBoxAnchor anchor)
    {
        this.anchor = anchor;
        
        // A modal is used only when no parent is given; clicking it closes the box.
        doesUseModal = anchor.Parent == null;

        // Destroying the target disposes this box and hides its view.
        Disposables.Add(anchor.Target.OnDestroyAsObservable().Subscribe(_ => Dispose()));

        ConfigureTrigger(anchor.TargetAsSelectable);
    }

    /// <summary>
    /// Tells that this floating box has either been closed or destroyed.
    /// </summary>
    public IObservable<Unit> Closing
    {
        get
        {
            // Emits once for each true to false change. Buffer of two with step one pairs each
            // value with the next, and the first false is skipped because there is no earlier
            // true.
            return isVisible
                .DistinctUntilChanged()
                .Buffer(2, 1)
                .Select(buffer => buffer[0] && !buffer[1])
                .WhereTrue()
                .Select(_ => Unit.Default);
        }
    }

    /// <summary>
    /// Tells whether this floating box is active, could be <code>true</code> or <code>false</code>.
    /// </summary>
    /// <seealso cref="isVisible"/>
    public IObservable<bool> Visible
    {
        get
        {
            return isVisible;
        }
    }

    /// <inheritdoc />
    public virtual void Dispose()
    {
        // Subscriptions are dropped before hiding, so closing does not fire triggers again.
        Disposables.Dispose();
        Show(false);
    }

    /// <summary>
    /// Creates the view shown by this floating box.
    /// </summary>
    /// <returns>The floating box view.</returns>
    protected abstract T CreateView();

    /// <summary>
    /// Instantiates a floating box.
    /// </summary>
    /// <returns>The floating box.</returns>
    protected T CreateView(GameObjectPrototype<T> prototype)
    {
        return YUIFloatingBoxView.Create(prototype, anchor);
    }

    /// <summary>
    /// Configures the <paramref name="control"/> taking into account the specifics of the <see cref="YUIFloatingBoxView"/>
    /// implementation.
    /// </summary>
    /// <param name="control">The control to configure to act as a trigger.</param>
    protected virtual void OnConfigureTrigger(Selectable control)
    {
        Disposables.Add(control.OnPointerClickAsObservable().Subscribe(_ => ToggleView()));
    }

    /// <summary>
    /// Toggles the <see cref="YUIFloatingBoxView"/> by calling <see cref="Show(bool)"/> with the opposite of the
    /// current value in <see cref="isVisible"/>.
    /// </summary>
    protected void ToggleView()
    {
        Show(!isVisible.Value);
    }

    /// <summary>
    /// Responsible for showing the <paramref name="view"/> smoothly. First charades the system that this floating box
    /// is visible in <see cref="isVisible"/>. If the <paramref name="view"/> is already there, just shows it on screen.
    /// Otherwise it instantiates <see cref="modal"/> and <paramref name="view"/>, and shows it once ready.
    /// </summary>
    /// <param name="shouldShow">If true, shows the <paramref name="view"/>. Otherwise destroys it.</param>
    /// <seealso cref="isVisible"/>
    /// <seealso cref="doesUseModal"/>
    protected void Show(bool shouldShow)
    {
        // Repeated calls with the same value are ignored, which makes toggling and closing
        // idempotent.
        if (isVisible.Value == shouldShow)
        {
            return;
        }

        if (shouldShow)
        {
            if (view != null)
            {
                view.Show(true);
            }
            else
            {
                if (doesUseModal)
                {
                    // The modal is created before the view so the view can be placed under it once
                    // ready.
                    modal = YUIModal.Display(anchor.ParentMenuPageAsTransform, () => Show(false));
                }

                view = CreateView();

                // Showing waits for OnReady so layout is done first; the modal is re-parented at
                // that point.
                view.OnReady.Subscribe(_ =>
                {
                    if (doesUseModal)
                    {
                        modal.Parent((RectTransform)view.transform);
                    }

                    view.Show(true);
                });
            }
        }
        else
        {
            if (doesUseModal)
            {
                // The modal exits when the hide finishes, so it is removed together with the view.
                view.Show(false, modal.Exit);
            }
            else
            {
                view.Show(false);
            }
        }

        // Visibility is set at once even though the view shows or hides later.
        isVisible.Value = shouldShow;
    }

    /// <summary>
    /// Null-checks the <paramref name="control"/> to avoid errors if missing and call <see cref="OnConfigureTrigger(Selectable)"/>.
    /// </summary>
    /// <param name="control">The control to configure to act as a trigger.</param>
    private void ConfigureTrigger(Selectable control)
    {
        if (control == null) return;

        OnConfigureTrigger(control);
    }
}
