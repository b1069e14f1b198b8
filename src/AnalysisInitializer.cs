/*
 * An empty singleton behaviour; all of its singleton handling comes from the base class.
 */
using UnityEngine;

public class AnalysisInitializer : SingletonBehaviour<AnalysisInitializer> { }
