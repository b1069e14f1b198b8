/*
 * Defines the "Debug" preset by passing its name and six CrossScaledValue settings to AmpPreset;
 * it adds no behavior of its own.
 */
using System;

namespace DSPLib
{
	public class DebugAmp : AmpPreset
	{
		public DebugAmp() : base ("Debug", 	new CrossScaledValue(0.001f, 0.1f, 0f), 
											new CrossScaledValue(0f, 0.1f, 0f), 
											new CrossScaledValue(0.01f, 0.02f, 0f), 
											new CrossScaledValue(0f, 0.6f, 0f), 
											new CrossScaledValue(300, 700, 370), 
											new CrossScaledValue(2500, 10000, 8000))
		{
			
		}
	}	
}
