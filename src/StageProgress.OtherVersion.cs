using System;

using UnityEngine;

using UniRx;

/// <summary>
/// Track of time credited to complete the stage.
/// </summary>
public class StageProgress {
   #region Static properties
   /// <summary>
   /// Sessions of 5 seconds or less are never credited.
   /// </summary>
   static readonly TimeSpan TimeDeltaThreshold = TimeSpan.FromSeconds(5);
   #endregion

   #region Publics
   /// <summary>
   /// Is currently paused into another context?
   /// </summary>
   public bool IsPaused { get; private set; }
   /// <summary>
   /// Which stage is this progress pointing to?
   /// </summary>
   public DailyLessonStageKey Key { get; private set; }
   /// <summary>
   /// Stage gets a runtime when paused.
   /// </summary>
   public ReadOnlyReactiveProperty<bool> HasRuntime { get; private set; }
   /// <summary>
   /// A 0-1 value for completion.
   /// </summary>
   public ReadOnlyReactiveProperty<float> Completion { get; private set; }
   /// <summary>
   /// Stage's target credited time length.
   /// </summary>
   public ReactiveProperty<TimeSpan> Length { get; private set; }
   /// <summary>
   /// Credited runtime accumulated.
   /// </summary>
   public ReactiveProperty<TimeSpan> Runtime { get; private set; }
   /// <summary>
   /// Duration of latest session.
   /// </summary>
   public TimeSpan LastPlayTimeDelta { get; private set; }
   /// <summary>
   /// If is continuously tracking time once not paused.
   /// </summary>
   public BoolReactiveProperty IsTrackable { get; private set; }

   public StageProgress(TimeSpan Length, TimeSpan StartRuntime) {
      this.Length = new ReactiveProperty<TimeSpan>(Length);
      this.Runtime = new ReactiveProperty<TimeSpan>(StartRuntime);
      this.Completion = Runtime.CombineLatest(this.Length, (CurrentRuntime, TargetLength) => {
         // This is the ratio of credited time to length, capped at 1. For example, 450 of 600
         // seconds gives 0.75.
         return Mathf.Clamp01((float)(CurrentRuntime.TotalSeconds / TargetLength.TotalSeconds));
      })
         .DistinctUntilChanged()
         .ToReadOnlyReactiveProperty();
      this.HasRuntime = Runtime.Select(Arg => Arg > TimeSpan.Zero).DistinctUntilChanged().ToReadOnlyReactiveProperty();
      // Progress starts paused, so a Pause before the first Unpause is ignored and LastUnpaused is
      // never read while unset.
      this.IsPaused = true;
      this.IsTrackable = new BoolReactiveProperty();
   }

   public void Pause(bool IsZeroedOut) {
      if (IsPaused) {
         return;
      }

      IsPaused = true;
      // When zeroed out, exactly the remaining length is credited. For example, a length of 600 s
      // with 420 s credited adds 180 s, so completion becomes 1. Otherwise the wall-clock time
      // since Unpause is used.
      LastPlayTimeDelta = IsZeroedOut ? Length.Value - Runtime.Value : DateTime.Now - LastUnpaused.Value;
      IsTrackable.Value = LastPlayTimeDelta > TimeDeltaThreshold;

      if (IsTrackable.Value) {
         Runtime.Value += LastPlayTimeDelta;
      }
   }

   /// <summary>
   /// When unpausing, save runtime stamp.
   /// </summary>
   public void Unpause() {
      if (!IsPaused) {
         return;
      }

      LastUnpaused = DateTime.Now;
      IsPaused = false;
      // This is reset so the next crediting Pause changes the value again and emits.
      IsTrackable.Value = false;
   }
   #endregion

   #region Privates
   DateTime? LastUnpaused;
   #endregion
}
