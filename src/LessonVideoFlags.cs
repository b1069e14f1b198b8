/*
 * Bit flags for a lesson's videos; a lesson with both wide and closeup videos has the value 3.
 */
using System;
using UnityEngine;

[Flags]
public enum LessonVideoFlags
{
	None = 0x0,
	HasWideVideo = 1 << 0,
	HasCloseupVideo = 1 << 1,
}
