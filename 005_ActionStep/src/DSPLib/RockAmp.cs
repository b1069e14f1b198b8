using System;

namespace DSPLib
{
	/// <summary>
	/// Overrides nothing, so SoundPreset behaviour applies to all six attributes.
	/// </summary>
	public class RockAmp : SoundPreset
	{
		public RockAmp() : base ("Rock Amp", new Attribute (1f, 30f, 0f),
											new Attribute (0f, 0.01f, 0f), 
											new Attribute (10f, 30f, 0f), 
											new Attribute (0f, 0.006f, 0f), 
											new Attribute (50, 300, 170), 
											new Attribute (500, 63500, 4000))
		{
			
		}
	}
}
