using System;

namespace DSPLib
{
	/// <summary>
	/// Overrides nothing, so SoundPreset behaviour applies to all six attributes.
	/// </summary>
	public class DebugAmp : SoundPreset
	{
		public DebugAmp() : base ("Debug", 	new Attribute (0.001f, 0.1f, 0f), 
											new Attribute (0f, 0.1f, 0f), 
											new Attribute (0.01f, 0.02f, 0f), 
											new Attribute (0f, 0.6f, 0f), 
											new Attribute (300, 700, 370), 
											new Attribute (2500, 10000, 8000))
		{
			
		}
	}	
}
