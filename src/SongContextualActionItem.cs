/*
 * Wraps a song contextual action key as a menu item. SongContextualActionKey is an alias for
 * SongContextAction, and the item's icon and label come from two lookup switches keyed the same
 * way. The constructor passes the key, the dispatch delegate, the icon and the label to the
 * ContextualAction base. WithState adds a second state through ToggleTo and returns the same
 * instance so calls can be chained.
 */
using System;
using Object = UnityEngine.Object;
using UniRx;
using SongContextualActionKey = SongContextAction;

    public sealed class SongContextualActionItem : ContextualAction<SongContextualActionKey>
    {
        public SongContextualActionItem(SongContextualActionKey dispatchKey, Action<IObserver<Unit>> dispatch)
            : base(dispatchKey, dispatch, GetIconFor(dispatchKey), GetStateTextFor(dispatchKey))
        {}
     
        /// <summary>
        /// Adds an alternate key, with its own dispatch, icon and label, to an existing item, for
        /// example Unfavorite on a Favorite item. isOneState and isStacked are passed through to
        /// ToggleTo unchanged.
        /// </summary>
        public SongContextualActionItem WithState(
            SongContextualActionKey dispatchKey,
            Action<IObserver<Unit>> dispatch,
            Func<bool> isOneState,
            bool isStacked)
        {
            ToggleTo(dispatchKey, dispatch, GetIconFor(dispatchKey), GetStateTextFor(dispatchKey), isOneState, isStacked);
            return this;
        }

        private static ContextualActionIcon GetIconFor(SongContextualActionKey dispatchKey)
        {
            switch (dispatchKey)
            {
                case SongContextualActionKey.Favorite: return ContextualActionIcon.HeartPlus;
                case SongContextualActionKey.Unfavorite: return ContextualActionIcon.HeartMinus;
                case SongContextualActionKey.Rate: return ContextualActionIcon.Star;
                case SongContextualActionKey.Copy: return ContextualActionIcon.Copy;
                case SongContextualActionKey.Delete: return ContextualActionIcon.TrashBin;
                case SongContextualActionKey.Edit: return ContextualActionIcon.EditPencil;
                case SongContextualActionKey.Report: return ContextualActionIcon.ReportFlag;
                case SongContextualActionKey.AddToCollection: return ContextualActionIcon.Collection;
                case SongContextualActionKey.GiveAsAssignment: return ContextualActionIcon.Assignment;
                case SongContextualActionKey.ViewChordChart: return ContextualActionIcon.ChordChart;
                case SongContextualActionKey.VisitCreator: return ContextualActionIcon.Profile;
                // Keys not listed get no icon here and an empty label below, so an unknown key
                // still builds an item without throwing.
                default: return ContextualActionIcon.None;
            }
        }

        private static string GetStateTextFor(SongContextualActionKey dispatchKey)
        {
            switch (dispatchKey)
            {
                case SongContextualActionKey.Favorite: return "Add to favorites";
                case SongContextualActionKey.Unfavorite: return "Remove favorite";
                case SongContextualActionKey.Rate: return "Rate";
                case SongContextualActionKey.Copy: return "Make a copy";
                case SongContextualActionKey.Delete: return "Delete song";
                case SongContextualActionKey.Edit: return "Edit song";
                case SongContextualActionKey.Report: return "Report song";
                case SongContextualActionKey.AddToCollection: return "Add to collection";
                case SongContextualActionKey.GiveAsAssignment: return "Give as assignment";
                case SongContextualActionKey.ViewChordChart: return "View chord chart";
                case SongContextualActionKey.VisitCreator: return "Visit creator's profile";
                default: return string.Empty;
            }
        }
    }
