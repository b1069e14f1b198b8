using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class that can be bundled into a list as set of predetermined stages for the DailyLesson to feature.
/// </summary>
public class DailyLessonStage {
   public DailyLessonStage(DailyLessonStageKey Key, int Weight, string Title, Color Color) {
      this.Key = Key;
      this.Weight = Weight;
      this.Title = Title;
      this.Color = Color;
   }

   public DailyLessonStageKey Key {
      get; private set;
   }
   public int Weight {
      get; private set;
   }
   public string Title {
      get; private set;
   }
   public Color Color {
      get; private set;
   }
   /// <summary>
   /// Length of the part in time and its start runtime while running a DailyLesson.
   /// </summary>
   public TimeSpan Length {
      get;
      set;
   }
   /// <summary>
   /// This is the runtime already credited when the stage instance is built.
   /// </summary>
   public TimeSpan StartRuntime {
      get;
      set;
   }
   public MusicStyle? StartPath {
      get;
      set;
   }
   public bool IsPlayable {
      get;
      set;
   }
   public int MapIndex {
      get;
      set;
   }

   /// <summary>
   /// A new dictionary is built on every read. The length is given in seconds, so 5 minutes becomes
   /// 300.
   /// </summary>
   public Dictionary<string, object> DataSignature {
      get {
         return new Dictionary<string, object>() {
            { "key", Key.ToString() }, { "length", Length.TotalSeconds }
         };
      }
   }
}
