/*
 * Provides an empty debug plotting hook. Because of the Conditional attribute, calls to it are
 * left out of the build unless the PARAMETER_OPTIMIZATION symbol is defined.
 */
using UnityEngine;
using Drasaren.WelEvaluator;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Drasaren.SignalProcessingDevelopment
{
	public class FunqDebugTest
	{
		[Conditional("PARAMETER_OPTIMIZATION")]
        public static void DebugPlotUserSignal(
			ref Drasaren.WelEvaluator.WelEvaluator evaluator,
			string title,
			string filename,
			int patternIndex = 0)
		{
		}
	}
}
