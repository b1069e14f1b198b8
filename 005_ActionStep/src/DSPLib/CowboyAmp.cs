using System;

namespace DSPLib
{
	/// <summary>
	/// Overrides nothing, so SoundPreset behaviour applies to all six attributes.
	/// </summary>
	public class CowboyAmp : SoundPreset
	{
		public CowboyAmp() : base ("Cowboy", new Attribute (1f, 2f, 0f), 
											 new Attribute (0f, 0.05f, 0f), 
											 new Attribute (0.05f, 0.075f, 0f), 
											 new Attribute (0f, 0.2f, 0f),
											 new Attribute (300, 700, 370), 
											 new Attribute (2500, 10000, 8000))
		{
			
		}
	}
}
