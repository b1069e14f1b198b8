/*
 * Defines the "Pop Amp" preset by passing its name and six CrossScaledValue settings to AmpPreset;
 * it adds nothing else.
 */
using System;

namespace DSPLib
{

	public class PopAmp : AmpPreset
	{
		public PopAmp() : base ("Pop Amp", 	new CrossScaledValue(0.01f, 0.05f, 0f), 
											new CrossScaledValue(0f, 3f, 0f),
											new CrossScaledValue(0.01f, 0.02f, 0f), 
											new CrossScaledValue(0f, 0.6f, 0f),
											new CrossScaledValue(50, 100, 60), 
											new CrossScaledValue(2500, 6000, 6000))
		{
			
		}
	}

}
