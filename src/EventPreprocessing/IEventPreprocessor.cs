/*
 * Contract for stages that map each detected event to any number of events, plus Flush.
 */
using System.Collections.Generic;

namespace EventPreprocessing
{
	interface IEventPreprocessor
	{
		IEnumerable<DetectedEvent> Process(DetectedEvent ev);
		IEnumerable<DetectedEvent> Flush();
	}
}
