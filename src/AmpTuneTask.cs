/*
 * Holds the settings for one pitch-finding exercise. The menu page fills it from task data or JSON
 * and hands it to the level.
 */
using UnityEngine;
using System.Collections.Generic;

public class AmpTuneTask : MinigameTaskBase
{
	public string Title { get; set; }
	public List<int> Notes { get; set; }
	public float TimeToAnswer { get; set; }
	public int ExersizeCount { get; set; }
	public int JumpRange { get; set; }
	public bool FixedIntervalJumps { get; set; }
	public bool ShowOctaves { get; set; }
	public List<int> NotesPerStar { get; set; }
}
