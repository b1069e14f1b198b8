/*
 * An empty subclass that inherits all of AlignmentAndStructureOptimization's behaviour unchanged.
 */
using UnityEngine;

public class AlignmentAndStructureOptimizationWrapper : AlignmentAndStructureOptimization { }
