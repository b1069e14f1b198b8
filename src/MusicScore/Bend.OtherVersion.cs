/*
 * Holds the settings of one note bend and turns them into a GuitarPro bend for GuitarPro-based
 * playback. ToGpBend starts from a plain bend and switches to a release shape for the PreBend and
 * Release specifiers. It then scales BendAlter into the bend value and builds a fixed three-point
 * curve.
 */
using System;
using GpBend = PhoneGuitarTab.Tablature.GuitarPro.Bend;
using GpBendType = PhoneGuitarTab.Tablature.GuitarPro.BendType;
using GpBendPoint = PhoneGuitarTab.Tablature.GuitarPro.BendPoint;

namespace MusicScore
{
	public class Bend
    {
		public Bend(	float bendAlter = 2.0f,
						SpecialBendTypeSpecifier? bendType = null,
						bool? accelerate = null,
						float? beats = null,
						float? firstBeat = null,
						float? lastBeat = null)
		{
			BendAlter = bendAlter;
			BendType = bendType;
			Accelerate = accelerate;
			Beats = beats;
			FirstBeat = firstBeat;
			LastBeat = lastBeat;
		}

		/// <summary>
		/// Copies each property of the other bend through the main constructor.
		/// </summary>
		public Bend(Bend otherBend) : this(		otherBend.BendAlter,
												otherBend.BendType,
												otherBend.Accelerate,
												otherBend.Beats,
												otherBend.FirstBeat,
												otherBend.LastBeat)
		{
		}

		public float BendAlter { get; set; }
		public SpecialBendTypeSpecifier? BendType { get; set; }
		public bool? Accelerate { get; set; }
		public float? Beats { get; set; }
		public float? FirstBeat { get; set; }
		public float? LastBeat { get; set; }

		// For use interfacing with Gp rendered engines (Unity Player)

		public GpBend ToGpBend()
		{
			GpBend gpBend = new GpBend();
			gpBend.Type = GpBendType.Bend;
			if (BendType != null)
			{
				// Any specifier other than PreBend or Release leaves the type as a plain Bend.
				switch ((SpecialBendTypeSpecifier)BendType)
				{
				case SpecialBendTypeSpecifier.PreBend:
					gpBend.Type = GpBendType.PrebendRelease;
					break;
				case SpecialBendTypeSpecifier.Release:
					gpBend.Type = GpBendType.BendRelease;
					break;
				default:
					break;
				}			
			}
			// For example, a BendAlter of 1.5 rounds to 3 steps and a Value of 75. A negative
			// alter gives the same positive value.
			int bendSteps = Math.Abs((int)Math.Round(BendAlter * 2));
			gpBend.Value = bendSteps * 25; // Gp bend values are in 1/4 steps
			gpBend.Points = new GpBendPoint[] { new GpBendPoint(), new GpBendPoint(), new GpBendPoint() }; 
			gpBend.Points[0].Position = 0;
			gpBend.Points[1].Position = 15;
			gpBend.Points[2].Position = 60;

			// Release shapes start at the full value and drop to zero by position 30. Plain bends
			// rise from zero to the full value at position 15 and hold it at 60.
			if (gpBend.Type == GpBendType.PrebendRelease ||
				gpBend.Type == GpBendType.BendRelease)
			{
				gpBend.Points[1].Position = 30;
				gpBend.Points[0].Value = gpBend.Value;
				gpBend.Points[1].Value = 0;
				gpBend.Points[2].Value = 0;
			}
			else
			{
				gpBend.Points[0].Value = 0;
				gpBend.Points[1].Value = gpBend.Value;
				gpBend.Points[2].Value = gpBend.Value;
			}

			return gpBend;
		}

    }
}
