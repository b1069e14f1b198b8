using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;

/// <summary>
/// Represents a YUIContextualMenuView UI element that is anchored to the equivalent menu button.
/// </summary>
public sealed class YUIContextualMenuView : YUIBubbleBoxView
{
    // needs to be instantiated for layout to work
    private static readonly GameObjectPrototype<YUIContextualMenuView> prototype = new GameObjectPrototype<YUIContextualMenuView>("YUIContextualMenu");

    /// <summary>
    /// An individual action in the contextual menu.
    /// </summary>
    [SerializeField]
    private YUIContextualActionView actionViewPrefab;

    /// <summary>
    /// Some kind of line that separates the different actions of this menu.
    /// </summary>
    [SerializeField]
    private RectTransform separationLinePrefab;

    [SerializeField]
    [Header("Action Icons")]
    private List<ActionIconInfo> actionIcons;

    /// <summary>
    /// Creates and returns a YUIContextualMenuView instance.
    /// </summary>
    /// <param name="actions">The actions the menu holds.</param>
    /// <param name="anchor">Container with the target to anchor the YUIContextualMenuView to
    /// as well as parameters that aid in positioning.</param>
    public static YUIContextualMenuView Create<TKey>(List<ContextualAction<TKey>> actions, YUIFloatingBoxAnchor anchor, IObserver<TKey> selectionObserver)
    {
        var contextualMenuView = Instantiate(prototype, anchor);
        contextualMenuView.Setup(actions, selectionObserver);
        return contextualMenuView;
    }

    private void Setup<TKey>(IList<ContextualAction<TKey>> actions, IObserver<TKey> selectionObserver)
    {
        // Separators go only between actions, so n actions give n minus 1 lines, and an empty list
        // gives none.
        var lastIndex = actions.Count - 1;
        for (var i = 0; i <= lastIndex; i++)
        {
            var action = actions[i];
            var actionView = contentTransform.InstantiateAndPrepare(actionViewPrefab);
            actionView.Initialize(action, GetSpriteForIconKey, selectionObserver);
            if (i < lastIndex)
            {
                contentTransform.InstantiateAndPrepare(separationLinePrefab);
            }
        }

        // Base setup runs after all action rows exist so layout covers them.
        Setup();
    }

    private Sprite GetSpriteForIconKey(ContextualActionIcon iconKey)
    {
      var predicateIconInfo = this.actionIcons.Find(x => x.Key == iconKey);
      // Icon keys with no matching entry give a null sprite rather than an error.
      return predicateIconInfo != null ? predicateIconInfo.Sprite : null;
    }

    /// <inheritdoc />
    protected override void Anchor()
    {
        // The menu starts at the target position before the bubble box resets and places it.
        selfRectTransform.position = anchor.Target.position;
        base.Anchor();
    }

    /// <summary>
    /// Attaches an individual icon resource to a view icon key
    /// </summary>
    [Serializable]
    private class ActionIconInfo
    {
        [SerializeField]
        private ContextualActionIcon key;

        [SerializeField]
        private Sprite sprite;

        /// <summary>
        /// References the key of this action. If this action is toggleable both sides of the toggle
        /// should be included as separate entries.
        /// </summary>
        public ContextualActionIcon Key => key;

        /// <summary>
        /// The sprite associated with the action defined by the Key
        /// </summary>
        public Sprite Sprite => sprite;
    }
}
