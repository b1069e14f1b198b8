/*
 * Tracks per-task completion and serves daily-lesson tasks per stage. DailyLessonTaskCompletion
 * holds reactive minimum-star and completion-rate values, fed either by part results or by single
 * values. DailyLessonTaskRepository builds one playlist per playable non-Learn stage from cached
 * content stashes and reports readiness once all of them finish loading. It picks Learn-stage
 * tasks from mission progress and caches one completion object per song id or task id. Initialize
 * must run before HasContent or GetTasks, since those read the playlists it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

public class DailyLessonTaskCompletion {
	public DailyLessonTaskCompletion(EGKTaBB task, DailyLessonKey stage) {
		taskType = task.Type;

		// The field initializer has already set requiredStars to 1 here, so Learn tasks need 2
		// stars and all other stages keep 1.
		requiredStars = (stage == DailyLessonKey.Learn) ? 2 : requiredStars;

		CompletionRate = new ReactiveProperty<float>();
		MinStars = new ReactiveProperty<int>();
		StarCountPerPart = new Dictionary<int, int>();

		// Emits this object whenever either reactive value publishes, including once on
		// subscription, since ReactiveProperty replays its current value; Select discards the
		// combined flag.
		HasChanged =
			CompletionRate

				.CombineLatest(
					MinStars,
					(rate, stars) => rate != CompletionRate.Value || stars != MinStars.Value)

				.Select(changed => this);
	}

	readonly string taskType;
	readonly int requiredStars = 1;

	public ReactiveProperty<int> MinStars {
		get;
		private set;
	}

	public ReactiveProperty<float> CompletionRate {
		get;
		private set;
	}

	public Dictionary<int, int> StarCountPerPart {
		get;
		private set;
	}

	public IObservable<DailyLessonTaskCompletion> HasChanged {
		get;
		private set;
	}

	public bool IsCompleted {
		get {
			// Play and practice song tasks are done when their weakest part reaches requiredStars;
			// any other type needs a completion rate of at least 1.
			switch (taskType) {
				case "play_song":
				case "practice_song": {
					return MinStars.Value >= requiredStars;
				}

				default: {
					return CompletionRate.Value >= 1f;
				}
			}
		}
	}

	public bool IsUpdated {
		get;
		private set;
	}

	public void Update(List<SongPlayInformation> partResults) {
		// Results are stored by part index, so replaying a part replaces its earlier star count.
		for (int b = 0; b < partResults.Count; b++) {
			StarCountPerPart[partResults[b].SongPartIndex] = partResults[b].StarCount;
		}

		// Needs at least one part recorded, or Min has nothing to work on. Example: parts {0:3,
		// 1:0, 2:2} give MinStars 0 and CompletionRate 2/3.
		MinStars.Value = StarCountPerPart.Min(part => part.Value);
		CompletionRate.Value = (float)StarCountPerPart.Count(part => part.Value > 0) / (float)StarCountPerPart.Count;

		IsUpdated = true;
	}

	public void Update(float completionRate) {
		// Single-value updates apply only while no part results exist, so part-based data takes
		// precedence once recorded.
		if (StarCountPerPart.Count == 0) {
			CompletionRate.Value = completionRate;
		}
	}

	public void Update(int stars) {
		if (StarCountPerPart.Count == 0) {
			// Keeps the best count seen; for example, 2 followed by 1 leaves MinStars at 2.
			MinStars.Value = Mathf.Max(stars, MinStars.Value);
		}
	}

	public override string ToString() {
		return String.Format("[DailyLessonTaskCompletion: MinStars={0}, CompletionRate={1}, IsCompleted={2}]", MinStars.Value, CompletionRate.Value, IsCompleted);
	}
}

public class DailyLessonTaskRepository {
	public DailyLessonTaskRepository() {
		stashes = new Dictionary<StashKey, DailyLessonContentStash>();
		IsReady = new ReactiveProperty<bool>();

		// UsedSongIds is static, so a new repository starts without song exclusions left by an
		// earlier one.
		DailyLessonContentStash.UsedSongIds.Clear();
	}

	public MissionCategory? ChosenPath {
		get;
		set;
	}

	public ReactiveProperty<bool> IsReady {
		get;
		private set;
	}

	public string StartedTaskId {
		get;
		set;
	}

	/// <summary>
	/// Keyed by song id for fNVXEbf tasks and by task id otherwise, so tasks for the same song
	/// share one completion.
	/// </summary>
	Dictionary<string, DailyLessonTaskCompletion> completions = new Dictionary<string, DailyLessonTaskCompletion>();
	Dictionary<StashKey, DailyLessonContentStash> stashes;
	Dictionary<DailyLessonKey, DailyLessonPlaylist> playlists;
	int loadedPlaylistCount;
	bool isInitialized;
	/// <summary>
	/// Limits GetNextTask to a single re-entrant retry when the picked song already has a
	/// completion.
	/// </summary>
	bool isSwappingSongTask;

	/// <summary>
	/// Last clicked mission/riff Id (for priority).
	/// </summary>
	string lastClickedTaskId;

	public void Initialize() {
		// Later calls return at once, so playlists are created and loaded only once per
		// repository.
		if (isInitialized) {
			return;
		}

		isInitialized = true;

		CreatePlaylists();

		if (playlists.Count == 0) {
			IsReady.Value = true;
		}
		else {
			foreach (var playlist in playlists) {
				// A failed load only logs and is never counted, so IsReady stays false if any
				// playlist errors.
				playlist.Value.Load().Subscribe((unit) => { }, (error) => Debug.LogError(String.Format("[DailyLessonTaskRepository] Failed to load playlist for stage '{0}'. Reason: {1}", playlist.Key, error.Message)), () => {
					loadedPlaylistCount++;
					IsReady.Value = loadedPlaylistCount >= playlists.Count;
				});
			}
		}
	}

	public bool HasContent(DailyLessonKey stage) {
		if (stage == DailyLessonKey.Learn) {
			// Learn has no playlist; passing false checks for a next path task without moving
			// lastClickedTaskId.
			return GetNextPathTask(false) != null;
		}

		return playlists.ContainsKey(stage) && playlists[stage].HasContent;
	}

	public IList<EGKTaBB> GetTasks(DailyLessonKey stage, int count) {
		if (playlists.ContainsKey(stage)) {
			return playlists[stage].TakeTasks(count);
		}

		// Learn is never in playlists, so it reaches here and yields at most one task, marked as
		// clicked so the next call moves past it.
		if (stage == DailyLessonKey.Learn) {
			var task = GetNextPathTask(true);

			if (task != null) {
				return new List<EGKTaBB>() { task };
			}
		}

		return new List<EGKTaBB>();
	}

	public bool IsCompletionUpdated(EGKTaBB task) {
		return GetCompletion(task).IsUpdated;
	}

	public DailyLessonTaskCompletion GetCompletion(EGKTaBB task) {
		string key = (task is fNVXEbf) ? (task as fNVXEbf).SongData.SongId : task.Id;

		if (!completions.ContainsKey(key)) {
			// The required star count is fixed by the stage current at first request and stays
			// cached with the object.
			completions.Add(key, new DailyLessonTaskCompletion(task, DailyLesson.CurrentStage.Key));
		}

		return completions[key];
	}

	public string GetAnalyticsSource() {
		return String.Format("DailyLesson-{0}", GetContentSourceForAnalytics(DailyLesson.CurrentStage.Key));
	}

	string GetContentSourceForAnalytics(DailyLessonKey stage) {
		switch (stage) {
			case DailyLessonKey.Learn: {
				return "Syllabus";
			}

			default: {
				// Dictionary indexing throws for a non-Learn stage that has no playlist.
				return playlists[stage].ContentSourceForAnalytics;
			}
		}
	}

	public IEnumerable<MissionCategory> GetFinishedPaths() {
		return MissionProgress.GetAllCategories().Where(path => GetNextTask(path) == null);
	}

	static TDebafe[] GetFilters(DailyLessonKey stage) {
		switch (stage) {
			// WarmUp is the only stage given a filter, built with NoUserRatingOrGreaterOrEqualThan
			// and value 4; other stages get an empty array.
			case DailyLessonKey.WarmUp: {
				return new TDebafe[] {
					new TDebafe(TDebafe.Criteria.NoUserRatingOrGreaterOrEqualThan, 4f)
				};
			}

			default: {
				return new TDebafe[0];
			}
		}
	}

	EGKTaBB GetNextPathTask(bool markAsClicked) {
		return GetNextTask(ChosenPath ?? MissionProgress.GetCurrentCategory(), markAsClicked);
	}

	EGKTaBB GetNextTask(MissionCategory path, bool markAsClicked = false) {
		var pathData = MissionProgress.GetFurthestMission(path);

		// With no prior click, FindNextTask runs while skipping used song ids, else the task at
		// the path's next index is taken. After a click, this path's next task is used if the last
		// clicked task lies in another path and an index exists; otherwise the task following the
		// last click is used.
		var nextTask = (lastClickedTaskId == null) ?
			(MissionProgress.FindNextTask(pathData, DailyLessonContentStash.UsedSongIds) ?? pathData.GetTask(pathData.GetNextTaskIndex())) :
			((MissionProgress.GetTaskCategory(lastClickedTaskId) != path && pathData.GetNextTaskIndex() != -1) ? pathData.Tasks[pathData.GetNextTaskIndex()] : MissionProgress.GetFollowingTask(lastClickedTaskId, pathData.Category));

		if (nextTask != null && markAsClicked) {
			lastClickedTaskId = nextTask.Id;
			PrivarenSettings.LastMissionClicked = nextTask.ParentMission.Id;
		}

		if (nextTask is fNVXEbf) {
			var songTask = (nextTask as fNVXEbf);

			songTask.SetGenre(UserData.Genre);

			// A song that already has a completion triggers one retry through GetNextPathTask,
			// which uses ChosenPath or the current category rather than path. The original task is
			// kept if the retry returns null, and finally clears the flag even on exceptions.
			if (completions.ContainsKey(songTask.SongId) && !isSwappingSongTask) {
				isSwappingSongTask = true;
				try {
					nextTask = GetNextPathTask(markAsClicked) ?? nextTask;
				}
				finally {
					isSwappingSongTask = false;
				}
			}
		}

		return nextTask;
	}

	void CreatePlaylists() {
		playlists = new Dictionary<DailyLessonKey, DailyLessonPlaylist>();

		// Learn gets no playlist; its tasks come from mission progress instead.
		var stages = DailyLesson.Blueprint.PlayableStageMap.Select(entry => entry.Key).Where(stage => stage != DailyLessonKey.Learn);

		foreach (var stage in stages) {
			var stageBlueprint = DailyLesson.Blueprint[stage];

			playlists.Add(stage, new DailyLessonPlaylist(stage, GetContentStash(stage, stageBlueprint.Variant), stageBlueprint.PlaylistLength, GetFilters(stage)));
		}
	}

	DailyLessonContentStash GetContentStash(DailyLessonKey stage, int? variant = null) {
		// A blueprint variant overrides the stage's default stash choice.
		if (variant != null) {
			return GetContentStashForVariant(stage, variant.Value);
		}

		switch (stage) {
			case DailyLessonKey.WarmUp: {
				return GetOrCreateStash(StashKey.CompletedSongs, StashKey.TopSongs);
			}

			case DailyLessonKey.Explore: {
				return GetOrCreateStash(StashKey.MissingGoldStars, StashKey.WeeklyChallengeSongs);
			}

			default: {
				throw new NotImplementedException(String.Format("[DailyLessonTaskRepository] No content stash is defined for stage '{0}'", stage));
			}
		}
	}

	DailyLessonContentStash GetContentStashForVariant(DailyLessonKey stage, int variant) {
		if (stage == DailyLessonKey.Explore) {
			// Variant 0 and any unlisted value use TopSongs; for example, variant 7 gives
			// TopSongs.
			switch (variant) {
				case 1: {
					return GetOrCreateStash(StashKey.PrivarenSongs);
				}

				case 2: {
					return GetOrCreateStash(StashKey.WeeklyChallengeSongs);
				}

				case 3: {
					return GetOrCreateStash(StashKey.UserGeneratedSongs);
				}

				case 4: {
					return GetOrCreateStash(StashKey.MissingGoldStars);
				}

				case 0:
				default: {
					return GetOrCreateStash(StashKey.TopSongs);
				}
			}
		}

		// A variant on any stage other than Explore throws.
		throw new NotImplementedException(String.Format("[DailyLessonTaskRepository] No content stash is defined for stage '{0}' (with variant {1})", stage, variant));
	}

	DailyLessonContentStash GetOrCreateStash(StashKey source, StashKey? fallback = null) {
		// Stashes are cached by source, so stages naming the same source share one stash. The
		// fallback is attached only at first creation, so later calls with another fallback leave
		// it unchanged.
		if (!stashes.ContainsKey(source)) {
			DailyLessonContentStash stash;

			switch (source) {
				case StashKey.UserGeneratedSongs: {
					stash = new DailyLessonContentStash(source, 100, 2, 0, 4.5f);
					break;
				}

				case StashKey.MissingGoldStars: {
					stash = new DailyLessonContentStash(source, 100, 2, 1, 3f);
					break;
				}

				default: {
					stash = new DailyLessonContentStash(source, 100, 2, 0, 3f);
					break;
				}
			}
			
			if (fallback != null) {
				// The fallback goes through the same cache; if it is new, it is created without a
				// fallback of its own.
				stash.Fallback = GetOrCreateStash(fallback.Value);
			}

			stashes.Add(source, stash);
		}

		return stashes[source];
	}
}
