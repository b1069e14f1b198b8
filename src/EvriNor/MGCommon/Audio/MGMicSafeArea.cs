/*
 * Sets local x to safeArea.xMin times 2700, zeroing y and z.
 */
using UnityEngine;

namespace EvriNor.MGCommon.Audio
{
	public class MGMicSafeArea : SafeAreaHandler
	{
		protected override void SetSafeArea(Rect safeArea)
		{
			transform.localPosition = new Vector3(safeArea.xMin * 2700f, 0);
		}
	}
}
