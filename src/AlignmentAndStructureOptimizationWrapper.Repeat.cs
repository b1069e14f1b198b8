/*
 * Declares an empty subclass of AlignmentAndStructureOptimization that adds no members.
 */
using MusicXMLUtils;

public class AlignmentAndStructureOptimizationWrapper : AlignmentAndStructureOptimization
{
}
