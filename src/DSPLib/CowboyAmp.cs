/*
 * Defines the "Cowboy" preset by passing its name and six CrossScaledValue settings to AmpPreset;
 * it adds no behavior of its own.
 */
using System;

namespace DSPLib
{
	public class CowboyAmp : AmpPreset
	{
		public CowboyAmp() : base ("Cowboy", new CrossScaledValue(1f, 2f, 0f), 
											 new CrossScaledValue(0f, 0.05f, 0f), 
											 new CrossScaledValue(0.05f, 0.075f, 0f), 
											 new CrossScaledValue(0f, 0.2f, 0f),
											 new CrossScaledValue(300, 700, 370), 
											 new CrossScaledValue(2500, 10000, 8000))
		{
			
		}
	}
}
