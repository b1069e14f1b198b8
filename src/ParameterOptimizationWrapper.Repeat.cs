/*
 * Empty subclass exposing ParameterOptimization under its own class name.
 */
using Drasaren.SignalProcessingDevelopment;

public class ParameterOptimizationWrapper : ParameterOptimization
{
  
}
