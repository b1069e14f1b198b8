/*
 * Bar graph bar whose set length is never below 15.
 */
using UnityEngine;

public class SongStatisticsGraphBar : BarGraphBar
{
	const float MinLength = 15.0f;

	public override float Length
	{
		get
		{
			return base.Length;
		}

		protected set
		{
			base.Length = Mathf.Max(MinLength, value);
		}
	}
}
