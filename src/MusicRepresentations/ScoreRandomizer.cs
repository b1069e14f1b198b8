using System;
using System.Linq;
using PhoneGuitarTab.Tablature;
using PhoneGuitarTab.Tablature.GuitarPro;


namespace MusicRepresentations
{
	public static class ScoreRandomizer
	{
		public static readonly YLog Log = new YLog("ScoreRandomizer", YLog.Level.Warning);

		public static void RandomizeScoreForSkillTest(this IScore score)
		{
			// Dispatches on the runtime type, and any score that is neither a MusicScore.Score nor
			// a GpFile throws.
			TypeHelpers.Match<IScore, MusicScore.Score, GpFile> ( 
                score, 
                RandomizeMusicScore,
			    RandomizeGpFileScore, 
                UnknownScoreFormat 
            );
		}

		public static void RandomizeGpFile( GpFile score )
		{	
            // start by collecting everything we need to do the swapping
			var random = new Random();
            var trackCount = score.Body.Tracks.Length;
            var timeSections = score.CreateTimeSections();
            var measureTrackPairs = score.Body.MeasureTrackPairs;
            // The sections count measures in play order (repeats rolled out); the file holds each once.
            var rolledOut = score.RolledOutMeasureIndices();

			// then iterate through the sections, switching tracks to track 0
			for(int secIndex = 0; secIndex < timeSections.Count; ++secIndex)
			{
				var section = timeSections[secIndex];
				// Next(trackCount) returns a value from 0 to trackCount - 1; a trackCount of 0
				// also yields 0, so nothing is swapped.
				var pickedTrack = random.Next(trackCount);
				// Next never returns a negative value, so this branch is never taken.
				if(pickedTrack < 0)
				{
					Log.Warning("MixdownTracksFromSections: cannot Swap GuitarPro time section " + section.SectionId 
                                   + ", measures " + section.FirstMeasureIndex + "-" + section.LastMeasureIndex 
                                   + ", from track id = " + pickedTrack + " to track id = 0");
				}
				else if(pickedTrack > 0)
				{
                    // Swap Tracks
					// A track's header holds for the whole score, so only the first section swaps
					// it: slot 0 keeps the first section's track's settings (as
					// MusicScoreTimeSection.MixdownTracksFromSections does), and each later section
					// swaps its beats alone.
					if (secIndex == 0)
					{
						var keep = score.Body.Tracks[0];	
						score.Body.Tracks[0]  =  score.Body.Tracks[pickedTrack];
						score.Body.Tracks[pickedTrack] = keep;
					}
                    
                    // Swap the metameasures
                    for (int measureNumber = section.FirstMeasureIndex; measureNumber <= section.LastMeasureIndex; ++ measureNumber)
                    {
                        // A measure played again was swapped where it was first played.
                        if (Array.IndexOf(rolledOut, rolledOut[measureNumber]) < measureNumber) continue;
                        // Measure-track pairs are stored measure-major, with trackCount entries
                        // per measure; with 3 tracks, measure 2 of track 1 is at index 7.
                        int firstIndex = trackCount * rolledOut[measureNumber];
                        int pickedIndex = firstIndex + pickedTrack;

                        // simple swap
                        var tmp = measureTrackPairs[firstIndex].Beats;
                        measureTrackPairs[firstIndex].Beats = measureTrackPairs[pickedIndex].Beats;
                        measureTrackPairs[pickedIndex].Beats = tmp;
                    }
				}
				// track number 0 is correct, or swapped already, do nothing
			}
		}

		static void RandomizeMusicScore(MusicScore.Score score)
		{
			// Index 0 can be picked, which leaves the part order unchanged; the Random is created
			// fresh on every call.
			IListExtensions.Swap<MusicScore.Part>(score.Parts, 0, new Random().Next(score.Parts.Count));
		}

		static void RandomizeGpFileScore(GpFile score)
		{
			RandomizeGpFile(score);
		}

		static void UnknownScoreFormat(IScore score)
		{
			throw new ArgumentException("unknown score format");
		}
	}
}
