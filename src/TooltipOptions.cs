/*
 * Combinable tooltip behavior flags; for example ShowOnStart together with Sticky gives 9.
 */
using System;

[Flags]
public enum TooltipOptions
{
	None = 0,
	ShowOnStart = 1 << 0,
	PlayPointingAnimation = 1 << 1,
	IgnoreViewportOverflow = 1 << 2,
	Sticky = 1 << 3,
	AllowContentOverflow = 1 << 4,
}
