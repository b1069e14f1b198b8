/*
 * An empty subclass that inherits all of ParameterOptimization's behaviour unchanged.
 */
using UnityEngine;

public class ParameterOptimizationWrapper : ParameterOptimization { }
