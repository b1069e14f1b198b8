using System.Collections.Generic;

/// <summary>
/// Defines an SingleNote level for the
/// app server to request like the following:
/// {
/// 	"Title" : "Title1",
/// 	"Notes" : [48, 70],
/// 	"NotesPerStar" : [2, 3],
/// 	"TimeToAnswer" : 4,
/// 	"ExersizeCount" : 3,
/// 	"JumpRange" : 5,
/// 	"FixedIntervalJumps" : false
/// }
/// </summary>
public class FindNoteLevelData : MinigameTaskBase
{
	// The title shown on the banner at the top of the screen
	// in the scale preview and the note finding sessions
	public string Title { get; set; }

	// An array of midi note numbers, representing all the
	// possible notes in a scale
	public List<int> Notes { get; set; }

	// The amount of time given to the player to 
	// find the note indicated on the speaker
    public float TimeToAnswer { get; set; }

	// How many notes the player must find before it 
	// ranks a 3-star rating (also implicitly sets the minimum
	// identification amount for 1 or 2 star ratings)
	public int ExersizeCount { get; set; }

	// The maximum hop interval between notes
	public int JumpRange { get; set; }

	// Indicates that the jump must only be equal or greater
	// than the JumpRange.  For example, if a the Notes range
	// is [48, 60] and the JumpRange is 4, the note that would
	// get played next could only have the _exact_ value of
	// the 4th step in the scale structure.  IE, if the 
	// current note is 48, the next one would be 53.  Similarly,
	// if the current note is 60, the next can only be 51.
	// If set to false, then the interval between two notes can
	// go up to plus or minus the JumpRange.  
	public bool FixedIntervalJumps { get; set; }

	// This property is intended to be used for advanced 
	// students of music, where knowing the exact octave a 
	// note is in holds more importance in the solfege exercise
	public bool ShowOctaves { get; set; }

	// Specifies how many notes must be answered to 
	// earn the corresponding amount of stars.
	public List<int> NotesPerStar { get; set; }
}
