using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using UniRx;

/// <summary>
/// A pipeline (of `DailyLessonTask`s) that define the content (and its state while running) of a Daily Lesson stage.
/// </summary>
public class DailyLessonStageInstance {
   #region Static properties
   /// <summary>
   /// Number of skips for an stage.
   /// </summary>
   const int SKIP_QUOTA = 3;
   #endregion

   #region Publics
   /// <summary>
   /// Track of the stage credited completion time.
   /// </summary>
   public StageProgress Progress { get; private set; }
   public ReadOnlyReactiveProperty<StageState> State { get; private set; }
   /// <summary>
   /// Tasks fed to the stage for running.
   /// </summary>
   public ReactiveCollection<DailyLessonTask> Tasks { get; private set; }
   public ReactiveCollection<DailyLessonTask> SkippedTasks { get; private set; }
   /// <summary>
   /// Task running
   /// </summary>
   public DailyLessonTask CurrentTask { get { return Tasks.LastOrDefault(); } }
   public DailyLessonTask PreviousTask { get { return Tasks.Count > 1 ? Tasks[Tasks.Count - 2] : null; } }
   public int CurrentTaskIndex { get { return Tasks.Count - 1; } }

   public DailyLessonStageKey Key { get; private set; }
   public int MapIndex { get; private set; }
   public string Title { get; private set; }
   public Color Color { get; private set; }
   /// <summary>
   /// Only for `NewContent` stage.
   /// </summary>
   public MusicStyle? Path { get; private set; }
   /// <summary>
   /// Only for `NewContent` stage.
   /// </summary>
   public bool SupportsPathSelection { get { return Key == DailyLessonStageKey.NewContent; } }

   /// <summary>
   /// Can user skip tasks on this stage?
   /// </summary>
   public BoolReactiveProperty SupportsContentSkipping { get; private set; }

   /// <summary>
   /// Is the stage ready to be concluded?
   /// </summary>
   public ReadOnlyReactiveProperty<bool> IsCompleted { get; private set; }
   public ReadOnlyReactiveProperty<bool> RanOutOfContent { get; private set; }
   /// <summary>
   /// Can user skip the stage's current task?
   /// </summary>
   public ReadOnlyReactiveProperty<bool> CanUserSkip { get; private set; }
   /// <summary>
   /// Did this stage get tasks for running?
   /// </summary>
   public BoolReactiveProperty WasFed { get; private set; }
   /// <summary>
   /// Does the repository hold more content for this stage?
   /// </summary>
   public BoolReactiveProperty HasMoreContentAvailable { get; private set; }

   /// <summary>
   /// Is the stage introducing itself?
   /// </summary>
   public BoolReactiveProperty IsIntroduced { get; set; }
   /// <summary>
   /// Is the stage concluded?
   /// </summary>
   public BoolReactiveProperty IsConcluded { get; set; }
   /// <summary>
   /// New content stage needs user to select a path.
   /// </summary>
   public BoolReactiveProperty RequiresPathSelection { get; set; }
   /// <summary>
   /// Has user skipped the current task of this stage?
   /// </summary>
   public BoolReactiveProperty HasUserSkippedCurrentTask { get; set; }
   /// <summary>
   /// How many more times can user skip a task on this stage.
   /// </summary>
   public IntReactiveProperty SkipQuota { get; private set; }

   public UniRx.IObservable<Unit> Track { get; private set; }

   public DailyLessonStageInstance(DailyLessonStage Stage) {
      Key = Stage.Key;
      MapIndex = Stage.MapIndex;
      Title = Stage.Title;
      Color = Stage.Color;

      Path = Stage.StartPath;
      Progress = new StageProgress(Stage.Length, Stage.StartRuntime);
      Tasks = new ReactiveCollection<DailyLessonTask>();
      SkippedTasks = new ReactiveCollection<DailyLessonTask>();
      // Path selection is needed only for the NewContent stage, when no start path was given and
      // the kit allows it.
      RequiresPathSelection = new BoolReactiveProperty(SupportsPathSelection && !Path.HasValue && CustomizationKit.IsPathSelectionPossible);
      HasMoreContentAvailable = new BoolReactiveProperty(true);
      HasUserSkippedCurrentTask = new BoolReactiveProperty(true);
      WasFed = new BoolReactiveProperty(true);
      // A stage resumed with credited runtime starts already introduced and skips its intro.
      IsIntroduced = new BoolReactiveProperty(Progress.HasRuntime.Value);
      RanOutOfContent = SkippedTasks
         .ObserveCountChanged(emitInitialEvent: true)
         .CombineLatest(HasMoreContentAvailable, WasFed, (SkipCount, HasMoreContent, WasFed) => {

            // This is true only after a fetch came back empty, the repository reports nothing more
            // and no skipped task is left to return to. WasFed starts true, so this stays false
            // before the first fetch.
            if (!HasMoreContent && SkipCount == 0 && !WasFed) {
               Debug.LogWarningFormat("[DailyLessonStage] Stage '{0}' ran out of content!", Key);
               return true;
            }

            return false;
         })
         .ToReadOnlyReactiveProperty();
      // The stage counts as complete above 95% credited time. For example, 570 of 600 seconds is
      // exactly 0.95 and is not yet complete.
      IsCompleted = Progress.Completion.CombineLatest(RanOutOfContent, (Percent, RanOutOfTasks) => Percent > 0.95f || RanOutOfTasks).ToReadOnlyReactiveProperty();
      // A stage already complete when built starts concluded, so it goes straight to
      // StageConcluded without an outro.
      IsConcluded = new BoolReactiveProperty(IsCompleted.Value);
      // The order of checks sets priority: the intro comes first only while there is no runtime,
      // and completion beats path selection.
      State = Progress.HasRuntime.CombineLatest(IsCompleted, IsIntroduced, IsConcluded, RequiresPathSelection, (HasRuntime, IsCompleted, IsIntroduced, IsConcluded, RequiresPathSelection) => {
         if (!HasRuntime && !IsIntroduced) {
            return StageState.StageIntro;
         } else if (IsCompleted) {
            return IsConcluded ? StageState.StageConcluded : StageState.CompletedStageOutro;
         } else if (RequiresPathSelection) {
            return StageState.PathSelection;
         } else {
            return StageState.StagePlay;
         }
      })
         .DistinctUntilChanged()
         .ToReadOnlyReactiveProperty();

      // This emits each time a pause credits time, because Unpause resets IsTrackable to false.
      Track = Progress.IsTrackable
         .Where(isTrackable => { bool match = true; return isTrackable == match; })
         .AsUnitObservable();

      SkipQuota = new IntReactiveProperty(SKIP_QUOTA);
      SupportsContentSkipping = new BoolReactiveProperty(Key != DailyLessonStageKey.NewContent);
      // Skipping needs at least one fetched task, a free skip and more content in the repository.
      CanUserSkip = SupportsContentSkipping.CombineLatest(
            HasMoreContentAvailable,
            SkipQuota,
            Tasks.ObserveCountChanged(emitInitialEvent: true),
            (UserCanSkip, HasMoreContent, SkipQuotaLeft, TaskCount) => UserCanSkip && HasMoreContent && SkipQuotaLeft > 0 && TaskCount > 0
      ).DistinctUntilChanged().ToReadOnlyReactiveProperty();

      // Every skipped task uses one skip, and taking one out of SkippedTasks gives it back. The
      // clamp keeps the quota between 0 and SKIP_QUOTA.
      SkippedTasks.ObserveAdd().Subscribe(_ => {
         IncreaseSkipQuota(-1);
      });

      SkippedTasks.ObserveRemove().Subscribe(_ => {
         IncreaseSkipQuota(+1);
      });
   }

   public void OnApplicationPause() {
      // When content has run out, the pause credits the rest of the length so the stage can
      // complete.
      Progress.Pause(RanOutOfContent.Value);
   }

   public void OnApplicationUnpause() {
      Progress.Unpause();
   }

   public bool GetNextTask() {
      // The repository is not queried until a path is chosen.
      if (RequiresPathSelection.Value) {
         return false;
      }

      var NextTask = CustomizationKit.TaskRepository.GetNextTask(Key);
      var TaskWasFound = NextTask != null;
      WasFed.Value = TaskWasFound;
      if (TaskWasFound) {
         Tasks.Add(NextTask);
      }

      // This is refreshed after every fetch, because it gates CanUserSkip and RanOutOfContent.
      HasMoreContentAvailable.Value = CustomizationKit.TaskRepository.HasMoreContent(Key);
      return WasFed.Value;
   }

   public bool SkipTask() {
      // The next task is fetched first, and only if skipping is allowed. If the fetch fails,
      // nothing is recorded as skipped.
      if (!CanUserSkip.Value || !GetNextTask()) {
         return false;
      }

      // After the new task is appended, PreviousTask is the task that was skipped.
      SkippedTasks.Add(PreviousTask);
      return true;
   }

   public void SetPath(MusicStyle Arg) {
      Path = Arg;
      RequiresPathSelection.Value = false;
   }

   public void MarkTaskAsDone(string Arg) {
      if (!SupportsContentSkipping.Value) {
         return;
      }

      // Finishing the task just skipped, while more content remains, gives back one skip.
      // Otherwise the matching task leaves SkippedTasks, which also gives back a skip. A task that
      // was never skipped changes nothing.
      if (PreviousTask != null && Arg == PreviousTask.Id && HasMoreContentAvailable.Value) {
         IncreaseSkipQuota(1);
      } else {
         SkippedTasks.Remove(Tasks.FirstOrDefault(task => task.Id == Arg));
      }
   }
   #endregion

   #region Privates
   /// <summary>
   /// For example, a quota of 3 plus 1 stays at 3, and 0 minus 1 stays at 0.
   /// </summary>
   private void IncreaseSkipQuota(int Amount = 1) {
      SkipQuota.Value = Mathf.Clamp(SkipQuota.Value + Amount, 0, SKIP_QUOTA);
   }
   #endregion
}
