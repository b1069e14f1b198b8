/*
 * Groups the parsed ad configuration: named ad sets, each mapping to a list of strings, plus the
 * ad contents and the lessons. The constructor starts all three empty so callers can add to them
 * without null checks.
 */
using System.Collections.Generic;

public class AdData
{
	// ------------------------------------------------------------------------
	// PUBLIC PROPERTIES
	// ------------------------------------------------------------------------
	public Dictionary< string, List< string > > AdSets { get; set; }
	public List< AdContent > Ads { get; set; }
	public List< AdLesson > Lessons { get; set; }

	// ------------------------------------------------------------------------
	// PUBLIC METHODS
	// ------------------------------------------------------------------------
	public AdData()
	{
		AdSets = new Dictionary< string, List< string > >();
		Ads = new List< AdContent >();
		Lessons = new List< AdLesson >();
	}
}
