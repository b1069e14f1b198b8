/*
 * Declares AnalysisInitializer as an empty SingletonBehaviour of its own type, adding no members.
 */
using UnityEngine;
using Drasaren.WelEvaluator;


public class AnalysisInitializer : SingletonBehaviour<AnalysisInitializer>
{
}
