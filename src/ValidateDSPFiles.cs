/*
 * Switches the exercise evaluator to another instrument. Piano weights are downloaded first only
 * when piano DNN evaluation is enabled and no DNN evaluator exists yet. Every other case sets the
 * instrument at once with null weights.
 */
using BestHTTP;
using UnityEngine;

public class ValidateDSPFiles
{
    private const string DSPDataFolder = "/DSPData/";

    private const string PianoWeightsFile = "PianoWeights202.bin";

    public static void SelectInstrument(Drasaren.WelEvaluator.WelEvaluator evaluator, Instrument instrument)
    {
        Instrument selectedInstrument = evaluator.SelectedInstrument;
        // Choosing the already selected instrument does nothing.
        if (instrument == selectedInstrument)
        {
            return;
        }
        bool needsWeights = instrument == Instrument.Piano && VariableDeclarations.Dsp.DNNEvaluationForPiano;
        if (!needsWeights)
        {
            LanleTor.Instance.GetExerciseSong().GetWelEvaluator().SetEvaluatedInstrument(instrument, null, false);
            return;
        }
        if (evaluator.DNNEvaluatorExists())
        {
            LanleTor.Instance.GetExerciseSong().GetWelEvaluator().SetEvaluatedInstrument(instrument, null, false);
            return;
        }
        // The request path is /DSPData/PianoWeights202.bin, resolved against the CloudFront base
        // URL.
        ApiRequest request = new ApiRequest(DSPDataFolder + PianoWeightsFile, HTTPMethods.Get, ApiAddresses.CloudFrontBaseUrl, true);
        request.Execute(delegate (ApiResponse response)
        {
            // The evaluator is looked up again when the response arrives instead of reusing the
            // parameter, and the result is dropped if none exists then.
            evaluator = LanleTor.Instance.GetExerciseSong().GetWelEvaluator();
            if (!(evaluator == null))
            {
                if (!response.IsSuccess)
                {
                    Debug.Log("Weight download failed: " + response);
                    // On failure the instrument is still switched, but without weights.
                    evaluator.SetEvaluatedInstrument(instrument, null, false);
                }
                else
                {
                    Debug.Log("Weight download Succeeded");
                    byte[] rawResponse = response.RawResponse;
                    evaluator.SetEvaluatedInstrument(instrument, rawResponse, false);
                }
            }
        });
    }
}
