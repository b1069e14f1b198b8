/*
 * Defines the "Rock Amp" preset by passing its name and six CrossScaledValue settings to
 * AmpPreset; it adds nothing else.
 */
using System;

namespace DSPLib
{
	public class RockAmp : AmpPreset
	{
		public RockAmp() : base ("Rock Amp", new CrossScaledValue(1f, 30f, 0f),
											new CrossScaledValue(0f, 0.01f, 0f), 
											new CrossScaledValue(10f, 30f, 0f), 
											new CrossScaledValue(0f, 0.006f, 0f), 
											new CrossScaledValue(50, 300, 170), 
											new CrossScaledValue(500, 63500, 4000))
		{
			
		}
	}
}
