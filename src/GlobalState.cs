/*
 * Holds static references to the current syllabus, mission, task and song. The syllabus can only
 * be set through SetCurrentSyllabus, which also starts unlock marking on it.
 */
using HumanAPI;

public static class GlobalState
{
  public static Syllabus CurrentSyllabus { get; private set; }
  public static Mission CurrentMission { set; get; }
  public static Task CurrentTask { set; get; }
  public static Song CurrentSong { set; get; }

  public static void SetCurrentSyllabus(Syllabus syllabus, NextSyllabusCallback callback)
  {
    CurrentSyllabus = syllabus;
    ReinitSyllabusTraversabilityInfo(callback);
  }

  public static void ReinitSyllabusTraversabilityInfo(NextSyllabusCallback callback)
  {
    // With no syllabus or a null callback, nothing is called.
    if (CurrentSyllabus == null)
    {
      return;
    }

    if (null == callback)
    {
      return;
    }

    CurrentSyllabus.MarkunlockedIfFree(callback);
  }

  public static void UnsetCurrentSyllabus()
  {
    CurrentMission = null;
    CurrentTask = null;
  }

  public static void Reset()
  {
    CurrentSyllabus = null;
    CurrentMission = null;
    CurrentTask = null;
    CurrentSong = null;
  }
}
