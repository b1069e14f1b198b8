using System;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    public class LinearDifficultyEstimationModel
    {
        /// <summary>
        /// Both indices are inclusive.
        /// </summary>
        public struct AnalysisRegion
        {
            // inclusive, index of first ExerciseEvent for analysis
            public int firstEventIdx { get; set; }
            // inclusive, index of last ExerciseEvent for analysis
            public int lastEventIdx { get; set; }
        }

        //float[songLen,#features]
        public float[,] songFeatureMatrix;

        // float[#features]
        public float[] featureWeights;

        /// <summary>
        /// The total event count, not the region size; it sets the matrix rows and the timing
        /// weight.
        /// </summary>
        public int numEventsInSong;

        // The first and the last relevant marks in the score for difficulty computation
        public AnalysisRegion analysisRegion;

        /// <summary>
        /// Constructor of the <see cref="LinearDifficultyEstimationModel"/> class.
        /// </summary>
        public LinearDifficultyEstimationModel(Instrument instrument, int nSongEvents, int firstEventIdx, int lastEventIdx)
        {
            numEventsInSong = nSongEvents;
            analysisRegion.firstEventIdx = firstEventIdx;
            analysisRegion.lastEventIdx = lastEventIdx;

            // Column order must match the feature indices the extractors write to; unused columns
            // keep weight 0.
            switch (instrument) {
                case Instrument.Piano:
                    int nPianoFeats = Enum.GetNames(typeof(pianoFeatureIds)).Length;
                    songFeatureMatrix = new float[numEventsInSong, nPianoFeats];
                    featureWeights = new float[nPianoFeats];
                    featureWeights[0] = 0.27649f;      //chord change
                    featureWeights[1] = 0.14403f;      //chord sie
                    featureWeights[2] = 0.2866f;       //hand displacement
                    featureWeights[3] = 0.14276f;      //ratio hands displacement 
                    featureWeights[4] = 0.7005f;       //interval distances weight
                    featureWeights[5] = 0.47408f;      //melodic novelty weight
                    break;

                case Instrument.LeadGuitar:
                    int nGtrFeats = Enum.GetNames(typeof(guitarFeaturesIds)).Length;
                    songFeatureMatrix = new float[numEventsInSong, nGtrFeats];
                    featureWeights = new float[nGtrFeats];
                    featureWeights[0] = 0.98669f;     //chord change
                    featureWeights[1] = 0.54901f;     //note memorization
                    featureWeights[2] = 0.03121f;     //single string
                    featureWeights[3] = 0.13831f;     //transisition b/n shapes
                    featureWeights[4] = 0.12767f;     //multiple fingering
                    featureWeights[5] = 3.13323f;     //chord memorization    
                    featureWeights[6] = 0.24215f;     //homophonic string gtr
                    featureWeights[7] = 1.15703f;     //bend
                    break;
                case Instrument.RhythmGuitar:
                    int nRhythmGtrFeats = Enum.GetNames(typeof(guitarFeaturesIds)).Length;
                    songFeatureMatrix = new float[numEventsInSong, nRhythmGtrFeats];
                    featureWeights = new float[nRhythmGtrFeats];
                    featureWeights[0] = 0.47029f;      //chord change
                    featureWeights[1] = 0.35123f;      //note memorization
                    featureWeights[2] = 0.04891f;      //single string
                    featureWeights[3] = 0.24241f;      //transisition b/n shapes
                    featureWeights[4] = 0;             //multiple fingering
                    featureWeights[5] = 0;             //chord memorization
                    featureWeights[6] = 0;             //homophonic string gtr
                    featureWeights[7] = 0;             //bend
                    break;
                case Instrument.Bass:
                    int nBassFeats = Enum.GetNames(typeof(guitarFeaturesIds)).Length;
                    songFeatureMatrix = new float[numEventsInSong, nBassFeats];
                    featureWeights = new float[nBassFeats];
                    featureWeights[0] = 0.50839f;      //chord change
                    featureWeights[1] = 0.28262f;      //note memorization
                    featureWeights[2] = 0.05009f;      //single string
                    featureWeights[3] = 0.24884f;      //transisition b/n shapes
                    featureWeights[4] = 0.11005f;      //multiple fingering
                    featureWeights[5] = 3.33438f;      //chord memorization
                    featureWeights[6] = 0;             //homophonic string gtr
                    featureWeights[7] = 0;             //bend
                    break;
                // For unsupported instruments the matrix and weights stay null, so scoring would
                // throw.
                case Instrument.Any:
                    Debug.LogError("Cannot produce difficulty estimate: Unsupported instrument.");
                    break;
                default:
                    Debug.LogError("Cannot produce difficulty estimate: Unsupported instrument.");
                    break;
            }
        }


        /// <summary>
        /// Takes the root mean square of the per-event weighted sums over the analysis region.
        /// </summary>
        public static float computeDifficultyEstimateForWholeSong(LinearDifficultyEstimationModel LDEM)
        {
            int firstId = LDEM.analysisRegion.firstEventIdx;
            int lastId = LDEM.analysisRegion.lastEventIdx;
            int nFeats = LDEM.featureWeights.Length;
            float sqrDiffEst = 0f;
            for (int k = firstId; k <= lastId; k++) {
                float diffEstK = 0f;
                for (int l = 0; l < nFeats; l++) {
                    diffEstK += LDEM.songFeatureMatrix[k, l] * LDEM.featureWeights[l];
                }
                sqrDiffEst += diffEstK * diffEstK;
            }
            int numEvents = lastId - firstId + 1;
            // Example: two events scoring 3 and 4 give sqrt((9 + 16) / 2) ≈ 3.54.
            float diffEst = Mathf.Sqrt(sqrDiffEst / numEvents);

            // diff estimate cannot be larger than maximum difficulty 15
            diffEst = Mathf.Min(diffEst, 15f);

            return diffEst;
        }
    }
}
