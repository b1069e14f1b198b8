/*
 * Decides which contextual actions a song menu offers and builds, for each one, a delegate that
 * performs it and reports the outcome to a UniRx observer. Each public operation has two
 * overloads. The SongContext overload handles the keys that need a loaded context (chord chart,
 * copy) and forwards every other key to the SongData overload. Building a delegate runs nothing;
 * the work starts only when the caller invokes it with an observer, and it ends with OnCompleted
 * or OnError. While the current profile is a dummy, most actions are wrapped so the
 * account-creation page is shown first, and the action runs from that page's callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Object = UnityEngine.Object;
using UniRx;
using BestHTTP;
using Privaren.Models;

public static class SongContextualActionDispatcher
    {
        private const string COPYRIGHT_INFRINGEMENT_FORM_FILENAME = "/copyrightInfrigment.html";

        /// <summary>
        /// Read only when checking whether GiveAsAssignment is available, so it must be set before
        /// that key is filtered.
        /// </summary>
        public static TeacherProfileManager TeacherProfileManager { get; set; }
     
        /// <summary>
        /// Returns a new list in the input order, holding only the keys available for this context.
        /// The input list is not changed.
        /// </summary>
        public static List<SongContextualActionKey> GetAvailableDispatchKeys(List<SongContextualActionKey> keys, SongContext songContext)
        {
            return FilterByPredicate(keys, keyOption =>  IsContextActionAvailable(keyOption, songContext));
        }
        
        public static List<SongContextualActionKey> GetAvailableDispatchKeys(List<SongContextualActionKey> keys, SongData song)
        {
            return FilterByPredicate(keys, keyOption => IsContextActionAvailable(keyOption, song));
        }

        public static System.Action<IObserver<Unit>> GetDispatchActionForDispatchKey(SongContextualActionKey dispatchKey, SongContext songContext, SongPreview preview)
        {
            // Actions need a real account unless a case clears requiresDummyProfile.
            System.Action<IObserver<Unit>> dispatchAction = null;
            bool requiresDummyProfile = true;
            switch (dispatchKey)
            {
                case SongContextualActionKey.Copy:
                    dispatchAction = originalObserver => CopySong(songContext, originalObserver);
                    break;
                case SongContextualActionKey.ViewChordChart:
                    requiresDummyProfile = false;
                    dispatchAction = originalObserver =>
                    {
                        ChordChartMenuPage.Show(songContext.ChordChartData);
                        originalObserver.OnCompleted();
                    };
                    break;
                default:
                    // Returns straight away, so forwarded keys are gated once, in the SongData
                    // overload, and not wrapped a second time here.
                    return GetDispatchActionForDispatchKey(dispatchKey, songContext.Song, preview);
            }

            // For a dummy profile, the returned delegate opens the account-creation page and
            // passes it a callback that runs the real action with the same observer.
            if (requiresDummyProfile && ProfileManager.Instance.IsDummyProfile)
            {
                return observer =>
                {
                    CreateAccountMenuPage.Show(() => { dispatchAction(observer); });
                };
            }
            else
            {
                return dispatchAction;
            }
        }

        public static System.Action<IObserver<Unit>> GetDispatchActionForDispatchKey(SongContextualActionKey dispatchKey, SongData song, SongPreview preview)
        {
            System.Action<IObserver<Unit>> dispatchAction = null;
            bool requiresDummyProfile = true;
            switch (dispatchKey)
            {
                case SongContextualActionKey.Favorite:
                case SongContextualActionKey.Unfavorite:
                    requiresDummyProfile = false;
                    // Both keys call the same toggle, so the key only changes the error text, for
                    // example "Couldn't unfavorite the song." for Unfavorite.
                    dispatchAction = originalObserver => FavoritesManager.ToggleFavorite(song, "Song Contextual Action Manager", didAddOrRemove =>
                    {
                        if (didAddOrRemove)
                        {
                            originalObserver.OnCompleted();
                        }
                        else
                        {
                            originalObserver.OnError(new Exception(string.Format("Couldn't {0}favorite the song.", dispatchKey == SongContextualActionKey.Unfavorite ? "un" : string.Empty)));
                        }
                    });
                    break;
                case SongContextualActionKey.AddToCollection:
                    dispatchAction = observer =>  AddSongToCollection(song, observer); ;
                    break;
                case SongContextualActionKey.Rate:
                    dispatchAction = observer =>
                    {
                        // The preview is rated when one was supplied; otherwise the song itself is
                        // used as the rateable item.
                        RatingMenuPage.Show(preview ?? (IRateable) song);
                        observer.OnCompleted();
                    };
                    break;
                case SongContextualActionKey.GiveAsAssignment:
                    dispatchAction = observer =>                
                    {
                        MassAssignmentForm.Show(song);
                        observer.OnCompleted();
                    };
                    break;
                case SongContextualActionKey.Edit:
                    dispatchAction = observer =>
                    {
                        // Opens the editor with false, then resets tutorial progress for the song.
                        // Copying passes true to the editor.
                        SongEditorLauncher.OpenEditor(song, false);
                        TutorialProvider.ResetProgressFor(song);
                        observer.OnCompleted();
                    };
                    break;
                case SongContextualActionKey.Copy:
                    // With only SongData, a copy first has to load the song's context through
                    // DuplicateSong, while the SongContext overload copies the loaded context
                    // directly.
                    dispatchAction = observer => DuplicateSong(song, observer);
                    break;
                case SongContextualActionKey.Delete:
                    dispatchAction = observer => DeleteSong(song, observer);
                    break;
                case SongContextualActionKey.Report:
                    dispatchAction = observer =>
                {
                    UrlOpener.Open(ApiAddresses.WebSiteAddress + COPYRIGHT_INFRINGEMENT_FORM_FILENAME + "?songid=" + song.SongId);
                    observer.OnCompleted();
                };
                break;
                case SongContextualActionKey.VisitCreator:
                    dispatchAction = observer => PublicProfileAccessControl.TryShowUserProfile(song.OwnerUserId, ProfileViewSource.SongContextualMenu, song.OwnerUserName, song.OwnerData.IsProfilePrivate, song.OwnerData.IsBondedToCurrentUser, () => observer.OnCompleted() );
                    break;
                default:
                    // Throws while the delegate is being built, for example for ViewChordChart,
                    // which only the SongContext overload handles.
                    throw new ArgumentException(string.Format("[SongContextualActionDispatcher] There's no action defined for the key '{0}'.", dispatchKey));
            }

            if (requiresDummyProfile && ProfileManager.Instance.IsDummyProfile)
            {
                return observer =>
                {
                    CreateAccountMenuPage.Show(() => { dispatchAction(observer); });
                };
            }
            else
            {
                return dispatchAction;
            }
        }

        /// <summary>
        /// Keeps each key that passes the filter, in the original order. Duplicates are kept if
        /// they pass.
        /// </summary>
        private static List<SongContextualActionKey> FilterByPredicate(List<SongContextualActionKey> keys, Func<SongContextualActionKey, bool> filter)
        {
            List<SongContextualActionKey> availableKeyOptions = new List<SongContextualActionKey>();

            foreach (var keyOption in keys)
            {
                if (filter(keyOption))
                {
                    availableKeyOptions.Add(keyOption);
                }
            }

            return availableKeyOptions;
        }

        private static bool IsContextActionAvailable(SongContextualActionKey dispatchKey, SongContext songContext)
        {
            switch (dispatchKey)
            {
                case SongContextualActionKey.ViewChordChart:
                    Instrument instrument = ProfileManager.LegacyCurrentInstrument;
                    // The chord chart needs the feature flag, a guitar or ukulele as the current
                    // instrument, and chart data in the context.
                    return Features.Content.ChordChart && (instrument == Instrument.OriginalGuitar || instrument == Instrument.Ukulele) && songContext.ChordChartData != null;
                default:
                    return IsContextActionAvailable(dispatchKey, songContext.Song);
            }
        }
        
        private static bool IsContextActionAvailable(SongContextualActionKey dispatchKey, SongData song)
        {
            // Compared against the legacy current instrument. Only Edit and Copy use the result.
            bool isForCurrentInstrument = song.Instrument == ProfileManager.LegacyCurrentInstrument;

            switch (dispatchKey)
            {
                case SongContextualActionKey.Favorite:
                case SongContextualActionKey.Unfavorite:
                case SongContextualActionKey.AddToCollection:
                case SongContextualActionKey.Rate:
                    return true;
                case SongContextualActionKey.GiveAsAssignment:
                    // Needs a teacher profile and an unlicensed song, and is hidden on bass.
                    return TeacherProfileManager.IsTeacher
                           && !song.SongMeta.IsLicensed
                           && ProfileManager.LegacyCurrentInstrument != Instrument.Bass;
                case SongContextualActionKey.Edit:
                    // Edit and Copy can never both show: Edit needs the song to be
                    // community-editable or owned by the user, and Copy needs both to be false.
                    return ProfileManager.LegacyCurrentInstrument.IsPluckedStringInstrument()
                           && isForCurrentInstrument
                           && (song.IsCommunityEditable || song.CurrentUserIsOwner);
                case SongContextualActionKey.Copy:
                    return ProfileManager.LegacyCurrentInstrument.IsPluckedStringInstrument()
                           && isForCurrentInstrument
                           && !song.SongMeta.IsLicensed && !song.CurrentUserIsOwner && !song.IsCommunityEditable && song.CopyAllowed && song.PublicSong;
                case SongContextualActionKey.Delete:
                    return song.CurrentUserIsOwner;
                case SongContextualActionKey.Report:
                    return song.IsUserSong && !song.CurrentUserIsOwner;
                case SongContextualActionKey.VisitCreator:
                    return song.IsUserSong && Features.Content.PublicProfile;
                // Any key not listed is hidden, including ViewChordChart when only SongData is
                // available.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Tutorial flags are deleted before the copy opens the editor. The observer completes once
        /// the editor launch has been requested.
        /// </summary>
        private static void CopySong(SongContext songContext, IObserver<Unit> observer)
        {
            TutorialProvider.DeleteTutorialFlagsFor(songContext.Song);
            CopySongData(songContext);
            observer.OnCompleted();
        }

        private static void AddSongToCollection(SongData song, IObserver<Unit> observer)
        {
            TutorialProvider.DeleteTutorialFlagsFor(song);

            // Looks for the user's preferred playlist that contains the song. If none is found, it
            // opens a new-collection page with the song; otherwise it adds the song to that
            // playlist.
            MyCollectionPlaylistManager
                .GetMostFavouritePlaylistContaining(song)
                .OnSuccessWrap().Then(targetPlaylist => {
                    if (targetPlaylist == null)
                    {
                        EditCollectionPage.Show(new PlaylistInfo(), song);
                        observer.OnCompleted();
                    }
                    else
                    {
                        SongFavouriteUpdater.AddSongToPlaylist(targetPlaylist, song, didSucceed =>
                        {
                            if (didSucceed)
                            {
                                observer.OnCompleted();
                            }
                            else
                            {
                                observer.OnError(new Exception("Failed to add song to collection."));
                            }
                        });
                    }
                }).Catch(e => observer.OnError(e));
        }

        private static void DuplicateSong(SongData song, IObserver<Unit> observer)
        {
            TutorialProvider.DeleteTutorialFlagsFor(song);
            // Loads the song's context behind a waiting screen labelled "Creating a copy...". On
            // success it copies the data; on failure it shows a popup and signals an error that
            // names the song's title.
            GenericWaitingScreen.ShowFor(SongContextProvider.GetContext(song, null), songContext =>
            {
                CopySongData(songContext);
                observer.OnCompleted();
            }, error =>
            {
                GenericErrorPopup.Show("Unable to create a copy!");
                observer.OnError(new Exception(string.Format("Unable to create copy of '{0}'", song.Title)));
            }, "Creating a copy...");
        }

        private static void DeleteSong(SongData song, IObserver<Unit> observer)
        {
            GenericChoicePopup.Show ("Are you sure?",
                                "Once you delete the song, it cannot be undone.",
                                new [] {"Yes", "No"},
                                pressedOption => {
                // Option 0 is "Yes". Any other choice completes the observer without an error, so
                // declining counts as a finished action and not a failure.
                if (pressedOption == 0) {
                    DeleteCurrentSong (song, observer);
                } else {
                    observer.OnCompleted ();
                }
            });
        }

        /// <summary>
        /// Builds a new song from the source and opens it in the editor. The parent id points at
        /// the source, the owner is the current profile, and the title gets " COPY" appended, so
        /// "Intro" becomes "Intro COPY".
        /// </summary>
        private static void CopySongData(SongContext songContext)
        {
            SongData song = songContext.Song;
            SongData newSong = new SongData(song.SongId, song.ContainsAudio);
            newSong.ParentSongId = song.SongId;
            newSong.OwnerUserId = ProfileManager.Instance.Current.Id;
            newSong.Type = song.Type;
            newSong.ExerciseTrackId = song.ExerciseTrackId;
            newSong.Title = song.Title + " COPY";
            newSong.Artist = song.Artist;
            newSong.EFType = song.EFType;

            if (song.AlignmentMetaDataInfo != null)
            {
                // The alignment metadata is deep-cloned so that editing the copy's alignment
                // leaves the source untouched.
                newSong.AlignmentMetaDataInfo = CloneUtility.DeepClone<AlignmentMetaData>(song.AlignmentMetaDataInfo);
            }

            newSong.SongAudioLink = song.SongAudioLink != null ? song.SongAudioLink.Clone() : null;
            newSong.AuxData = song.AuxData;
            // Revisions are refreshed while SongId still holds the source id from the constructor.
            // The id is cleared and the type set to a user song only afterwards, so the copy ends
            // as a user song whatever the source type was.
            newSong.RefreshRevisions(default (StreamingContext));

            newSong.Type = Song.SongType.PrivarenUserSong;
            newSong.SongId = null;

            SongEditorLauncher.OpenEditor(newSong, true);
        }


        /// <summary>
        /// Sends a POST to the user-song remove endpoint with the song's id as a parameter, behind
        /// a waiting screen.
        /// </summary>
        private static void DeleteCurrentSong(SongData song, IObserver<Unit> observer)
        {
            var waitRequest = new ApiRequest(
                                "/songs/user/remove/{id}",
                                HTTPMethods.Post);
            waitRequest.AddParameter("id", song.SongId);

            GenericWaitingScreen.StartWaiting("Deleting song...");

            waitRequest.Execute(response =>
            {
                // The waiting screen is stopped before the result is checked, so it closes on both
                // success and failure.
                GenericWaitingScreen.ForceStopWaiting();

                if (response.IsSuccess)
                {
                    observer.OnCompleted();
                }
                else
                {
                    GenericErrorPopup.Show("Could not delete the song");
                    observer.OnError(new Exception("Failed to delete song."));
                }
            });
        }
    }
