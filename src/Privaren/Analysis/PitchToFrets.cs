using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using Privaren.Analysis.Algorithms;
using Vertex = Privaren.Analysis.Algorithms.Dijkstra.Vertex;
using Console = UnityEngine.Debug;

namespace Privaren.Analysis
{
    public static class PitchToFrets
    {
        /// <summary>
        /// Optimize fretting accoring to given cost function for transitions.
        /// Note: Input should contain at most one list with null data, otherwise behaviour might be weird.
        /// </summary>
        /// <param name="dBstringSets"></param>
        /// <param name="GetTransitionCost"></param>
        /// <returns></returns>
        public static List<StringAndFret> SelectFrets(
            List<List<StringAndFret>> dBstringSets,
            Func<StringAndFret, StringAndFret, float> GetTransitionCost)
        {
            // Null-data start and end vertices give Dijkstra a single source and target, so the
            // first and last real notes may sit anywhere on the fretboard.
            Vertex maskedVertex = new Vertex(null);
            Vertex defaultVertex = new Vertex(null);


            // An empty note list makes an empty layer, which leaves the default vertex
            // unreachable.
            var verticeLayers = dBstringSets.Select(vertexList => vertexList.Select(data => new Vertex(data)).ToList());

            // The layers become masked, then one per note, then default, so every path takes
            // exactly one position from each note.
            List<List<Vertex>> verticeSets = verticeLayers.Prepend(new List<Vertex> { maskedVertex }).Append(new List<Vertex> { defaultVertex }).ToList();

            var previousVertexList = verticeSets.First();
            foreach (var currentVertexList in verticeSets.Skip(1))
            {
                foreach (var previousVertex in previousVertexList)
                {
                    foreach (var currentVertex in currentVertexList)
                    {
                        // The sentinels carry null data, so edges to or from them cost whatever
                        // the cost function returns for null; GetDistance returns 0 there.
                        var cost = GetTransitionCost(previousVertex.Data as StringAndFret, currentVertex.Data as StringAndFret);
                        previousVertex.AddEdge(currentVertex, cost);
                    }
                }
                previousVertexList = currentVertexList;
            }

            var allVertices = verticeSets.SelectMany(v => v).ToList();

            var shortestPath = Dijkstra.FindShortestPath(maskedVertex, defaultVertex, allVertices);

            // Sentinels and any null-data vertex are dropped, so the result holds at most one
            // position per note, in note order.
            return shortestPath.Where(v => v.Data != null).Select(v => (StringAndFret)v.Data).ToList();
        }

        /// <summary>
        /// Cost function for finger movements
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static float GetDistance(StringAndFret from, StringAndFret to)
        {
            if (from == null || to == null)
            {
                return 0;
            }

            // A string change costs 2 per string, so moving from string 0 to string 3 adds 6.
            float stringDistanceCost = Math.Abs(from.StringIndex - to.StringIndex) * 2f;
            float fretDistance       = Math.Abs(from.Fret        - to.Fret);

            // Small fret shifts are cheap, so 3 frets costs 0.6, but 4 frets costs the full 4.
            if (fretDistance < 4)
            {
                fretDistance *= 0.2f;
            }

            return stringDistanceCost + fretDistance;
        }

        /// <summary>
        /// Possible positions on the guitar fretboard according to a note's midi number
        /// </summary>
        /// <param name="midiNumber"></param>
        /// <param name="stringTuning"></param>
        /// <param name="maximumFret"></param>
        /// <returns></returns>
        public static IEnumerable<StringAndFret> GetPossiblePositionsOnFretboard(
            int midiNumber,
            StringTuning stringTuning,
            int maximumFret = 22)
        {
            // The "captured" value from the closure is initialized AT EVERY INIT of the enumerator.
            // Therefore, I'm saving the capo offset to avoid the subtraction for every call to the result enumerator.

            maximumFret -= stringTuning.Capo;

            // Each open string is raised by the capo, and the fret is counted from that raised
            // pitch. For MIDI 64 on an open string of 55 with capo 2, the fret is 7.
            return stringTuning.OpenStringMidiNotes
                               .Select(o => o + stringTuning.Capo)
                               .Select((halfSteps, stringIndex) => new StringAndFret(stringIndex, midiNumber - halfSteps, false))
                               .Where(possiblePosition => possiblePosition.Fret >= 0 && possiblePosition.Fret <= maximumFret);
        }

        /// <summary>
        /// Possible positions on the guitar fretboard according to a note's pitch class
        /// </summary>
        /// <param name="pitchClass"></param>
        /// <param name="stringTuning"></param>
        /// <param name="maximumFret"></param>
        /// <returns></returns>
        public static IEnumerable<StringAndFret> GetPossiblePositionsOnFretboard(
            PitchClass pitchClass,
            StringTuning stringTuning,
            int maximumFret = 22)
        {
            // The search starts at the tuning's lowest open note minus the capo minus 2, so it only
            // considers octaves in the guitar's range.
            foreach (int closestMidiNote in pitchClass.GetClosestMidiNotes(new Int24(stringTuning.MinOpenString -
                                                                                              stringTuning.Capo - 2)))
            {
                for (int string_index = 0; string_index < stringTuning.OpenStringMidiNotes.Length; ++string_index)
                {
                    int howManyHalfStepsBelow = stringTuning.OpenStringMidiNotes[string_index] + stringTuning.Capo;
                    int fret                  = closestMidiNote - howManyHalfStepsBelow;
                    // Here maximumFret is not reduced by the capo, unlike in the MIDI-number
                    // overload.
                    if (fret >= 0 && fret <= maximumFret)
                    {
                        yield return new StringAndFret(string_index, fret);
                    }
                }
            }
        }
    }
}
