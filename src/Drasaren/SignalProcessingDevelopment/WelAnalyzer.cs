/*
 * Loads one song's score into an evaluator for parameter optimization runs. It clears the
 * evaluator and the shared exercise from LanleTor, then builds a time grid and tempo track from
 * the score. Each time section is then loaded in turn, and each section first records where its
 * events begin.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using MusicScore;
using Drasaren.SignalProcessingDevelopment;
using Drasaren.WelEvaluator;
using UnityEngine;

namespace Drasaren.SignalProcessingDevelopment
{
  public class WelAnalyzer
  {
    /// <summary>
    /// Calls to this method are dropped unless PARAMETER_OPTIMIZATION is defined where they are
    /// made.
    /// </summary>
    [Conditional("PARAMETER_OPTIMIZATION")]
    public static void RunAnalysisForOneSong(ref Drasaren.WelEvaluator.WelEvaluator evaluatingObject, string inputWavPath, string inputScalePath, int numOfPastMeasuresInContext = 0)
    {
      evaluatingObject.clearExercise();
      ExerciseDatabook databook = new ExerciseDatabook(new ExerciseFile(inputWavPath, false) {EFType = ExerciseFile.ExerciseFileType.MXL}, MusicScore.Utilities.ScoreFromFilename(inputScalePath));
      var timegrid = databook.CreateTimeGrid();
      var e = LanleTor.Instance.GetExercise();
      e.ClearExerciseDefinitions();
      var measureList = new List<MusicScore.IMusicMeasure>();
      // Only the first part's measures feed the tempo track.
      foreach (var m in databook.MusicXmlScore.Parts[0].Measures)
        measureList.Add((MusicScore.IMusicMeasure)m);
      LanleTor.Instance.GetExercise().TempoTrack = MusicXmlExerciseLoader.CreateTempoTrack(measureList, timegrid);
      var sectionOrder = databook.TimeSections;
      // Identity order, so sections load in score order.
      int[] sectionInds = new int[sectionOrder.Count];
      for (int i = 0; i < sectionOrder.Count; i++)
        sectionInds[i] = i; // Set the original order.

      for (int sectionNum = 0; sectionNum < sectionInds.Length; sectionNum++)
      {
        var section = databook.TimeSections[sectionInds[sectionNum]];
        // The current event count is where this section's events will start.
        section.FirstExerciseEventIndex = e.GetExerciseEventCount();

        // Loads just this section's measure range into the evaluator.
        MusicXmlExerciseLoader.LoadMusicXmlScoreToEvaluator(evaluatingObject, databook.MusicXmlScore, timegrid,
          numOfPastMeasuresInContext, section.FirstMeasureIndex, section.LastMeasureIndex);
      }
    }
  }
}
