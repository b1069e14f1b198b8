/*
 * Routes the song overview and song end screens either to the combined overview-and-end page or to
 * the older separate pages. The choice depends on an engagement setting that is read on every
 * call.
 */
using System;
using Privaren.Models;

public static class SongMenuNavigator
{
	private static bool ShouldUseNewScreen
	{
		get
		{
			return VariableDeclarations.Engagement.SongOverviewAndEndMenu.Value;
		}
	}

	public static void ShowOverview(SongTask overview)
	{
		if (ShouldUseNewScreen)
		{
			SongOverviewAndEndMenuPage.ShowOverview(overview);
		}
		else
		{
			SongOverviewMenuPage.Show(overview);
		}
	}

	public static void ShowSongOverview(Song song, string source, bool openedFromPublicProfile = false)
	{
		if (ShouldUseNewScreen)
		{
			SongOverviewAndEndMenuPage.ShowOverview(song, source);
		}
		else
		{
			SongOverviewMenuPage.Show(song, source);
			// Only the older page takes this flag; the combined page is shown without it.
			SongOverviewMenuPage.Instance.OpenedFromPublicProfile = openedFromPublicProfile;
		}
	}

	public static void TryShowSongOverview(Song song, string source, string unlockButtonText, fWQaNPB lockedSongHandler, bool openedFromPublicProfile = false)
	{
		bool flag = SongDataManager.IsUserAllowedToPlaySong(song);
		if (flag)
		{
			ShowSongOverview(song, source, openedFromPublicProfile);
		}
		else if (song.SongMeta.IsLicensed)
		{
			// After the premium page closes, permission is checked again before the overview is
			// shown, so closing it while the song is still locked shows nothing.
			Action<bool> onMenuClosed = delegate(bool unlocked)
			{
				if (unlocked && SongDataManager.IsUserAllowedToPlaySong(song))
				{
					ShowSongOverview(song, source, openedFromPublicProfile);
				}
			};
			string lcBtnText = unlockButtonText;
			LicensedPremiumMenuPage.Show(onMenuClosed, null, null, null, lcBtnText, GKORHYe.Unlock);
		}
		else
		{
			lockedSongHandler.RKRdIfe();
		}
	}

	public static void ShowSongEnd(Song song, ExerciseData exercise, UserGameplayConfiguration playResult)
	{
		// Songs started from a guided lesson in unit mode get no end screen here.
		if (playResult.WasStartedFromGuidedLesson && (bool)VariableDeclarations.Engagement.GuidedLessonUnitMode)
		{
			return;
		}
		if (ShouldUseNewScreen)
		{
			SongOverviewAndEndMenuPage.ShowOutcome(song, playResult.Part, playResult.IsSongTaskAndStartedIncomplete);
		}
		else
		{
			SongEndMenuPage.Show(song, exercise, playResult);
		}
	}

	public static void HideOverview()
	{
		// Under the combined page, hiding the overview and hiding the song end close the same
		// page.
		if (ShouldUseNewScreen)
		{
			SongOverviewAndEndMenuPage.Hide();
		}
		else
		{
			SongOverviewMenuPage.Hide();
		}
	}

	public static void HideSongEnd()
	{
		if (ShouldUseNewScreen)
		{
			SongOverviewAndEndMenuPage.Hide();
		}
		else
		{
			SongEndMenuPage.Hide();
		}
	}
}
