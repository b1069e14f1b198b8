/*
 * Per-task level settings; zero NumRows makes the menu page build its preset first level.
 */
using UnityEngine;
using System.Collections.Generic;

public class BreakOutGameData : MinigameTaskBase {
  public int NumRows { get; set; }
  public int NumCols { get; set; }
  public VocalRange VoiceRangeFrom { get; set; }
  public List<int> Steps { get; set; }
}
