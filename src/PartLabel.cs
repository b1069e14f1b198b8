/*
 * Holds a label's text and measure number through set-only properties; nothing here reads them
 * back.
 */
using System.Diagnostics;


public class PartLabel
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private string   _text;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private int      _measure;
	
	public string  Text    { set { _text    = value; } }
	public int     Measure { set { _measure = value; } }
};
