using UnityEngine;

namespace Drasaren.MeterTracker
{
    // structure to hold parameters for the metrical tracking (mapping from high-level features to meter var trajectory)
    public class MeterParameters
    {
        // small constant derived from the machine epsilon. denominators are clamped with that. 
        public static readonly float epsilon = 1E-5f * Mathf.Sqrt(100.0f * Mathf.Epsilon);

        // audio decomposition parameters
        public float TFfsb;         // sampling rate for the subband envelope signals (Hz)
        public int TFframeSz;       // [samples] frame size for the STFT
        public int TFframeHop;      // [samples] hop size (overlap) between adjacent STFT frames
        public int TFbandCount;     // # of subbands in subband analysis
        public int MLcombineAdjBands;    // # of inter-band combinations

        // parameters for the periodicity vector calculation
        public float RSRhalfTime;           // [samples] leaky integrator half time
        public int[] RSrdelays;             // [samples] delay vector, distances to past vectors
        public int RSrcount;                // [] delay vector count
        public int maxResoDelay;
        public float[] RSralphas;           // [] feedback amounts for leaky integrators, one for each delay line
        public float[] RSrpowers;           // [] powers of the integrator outputs, for energy normalization
        public float[] RSrpowersImag;       // [] powers of the imag part of integrator outputs (for normalization)

        // onset detection
        public float EIEhalfTime;       // [samples]
                                        // pulse-section (EI) vector calculation
        public float EIrframeSz;    // [] integrator feedback amount
        public float EIrframeHop;   // [s] leaky integrator set framizations, hops

        // periodicity matching
        public float[] PMBGTws;                 // [] broadband compensation parameters (weights)

        // tempo tracking
        public float[] PMsigmaTrans = new float[] { 0.1f, 0.1f, 0.1f };            // [] tempo transition std

        public MeterParameters(int TFfs)
        {
            // setups for different sampling rates
            if (TFfs == 48000)
            {
                TFbandCount = 36;
                MLcombineAdjBands = 9;
                TFframeSz = 1024;
            }
            else if (TFfs == 44100)
            {
                TFbandCount = 36;
                MLcombineAdjBands = 9;
                TFframeSz = 1024;
            }
            else if (TFfs == 24000)
            {
                TFbandCount = 28;
                MLcombineAdjBands = 7;
                TFframeSz = 512;
            }
            else if (TFfs == 22050)
            {
                TFbandCount = 28;
                MLcombineAdjBands = 7;
                TFframeSz = 512;
            }
            else
            {
                // Unknown rates fall back to the 44.1/48 kHz band layout, so construction still
                // completes after the error is logged.
                TFbandCount = 36;
                MLcombineAdjBands = 9;
                TFframeSz = 1024;
                Debug.LogError("Unsupported sampling rate!");
            }

            // 50% overlap. we can only do 50% overlap with that setup
            TFframeHop = TFframeSz / 2;
            // Twice the frame rate. At 44100 Hz with a 512 hop this gives 2*44100/512 ≈ 172.27 Hz.
            // At 48000 Hz it gives 187.5 Hz, and 24000 Hz with a 256 hop also gives 187.5 Hz, so
            // each rate pair shares the same envelope rate.
            TFfsb = 2.0f * TFfs / TFframeHop;

            // parameters for the periodicity vector calculation
            RSRhalfTime = 3.0f * TFfsb;  // [samples] leaky integrator half time

            // the delay vector of the Reso output
            RSrcount = Mathf.RoundToInt(4.0f * TFfsb);
            RSrdelays = new int[RSrcount];
            for (int k = 0; k < RSrcount; k++)
                RSrdelays[k] = k + 1;
            // Delays run 1..RSrcount, so this always equals RSrcount.
            maxResoDelay = RSrdelays[RSrcount - 1];

            RSralphas = new float[RSrcount];    // [] feedback amounts for leaky integrators, one for each delay line
            for (int k = 0; k < RSrcount; k++)
                RSralphas[k] = Mathf.Pow(0.5f, RSrdelays[k] / RSRhalfTime);

            RSrpowers = new float[RSrcount];	    // [] powers of the integrator outputs
            RSrpowersImag = new float[RSrcount];   // [] powers of the imag part of outputs

            for (int k = 0; k < RSrcount; k++)
            {
                float a = RSralphas[k];
                // This guards the division, since a equal to ±1 would make 1-a^2 zero.
                if (Mathf.Abs(1f - a * a) <= float.Epsilon)
                {
                    RSrpowers[k] = 2f;
                    RSrpowersImag[k] = 0;
                }
                else
                {
                    // (1-a)^2/(1-a^2) reduces to (1-a)/(1+a). For the shortest delay at 44100 Hz,
                    // a ≈ 0.99866, so this is about 0.00067. The imaginary power is that value
                    // squared.
                    RSrpowers[k] = (1 - a) * (1 - a) / (1 - a * a);
                    RSrpowersImag[k] = Mathf.Pow(Mathf.Abs((1 - a) / (1 + a)), 2f);
                }
            }

            // pulse-section(EI) vector calculation
            EIEhalfTime = RSRhalfTime;	                        // [samples]
            // This is the same per-sample feedback as the delay-1 resonator, because both use the
            // same half time.
            EIrframeSz = Mathf.Pow(0.5f, 1.0f / EIEhalfTime);	                      // [] integrator feedback amount
            EIrframeHop = 0.0f;	                              // [s] frame hops, not strictly resampling

            // broadband compensating weights
            PMBGTws = new float[]{ 0.9370f
                         , 1.0000f
                         , 0.8201f
                         , 1.0885f
                         , 0.5985f
                         , 0.9267f
                         , 0.5932f
                         , 0.8664f
                         , 0.7684f};
            // Raising to 1.5849 spreads the weights. 1.0885 grows to about 1.144, 0.5985 shrinks
            // to about 0.443, and 1.0 is unchanged.
            for (int k = 0; k < PMBGTws.Length; k++)
                PMBGTws[k] = Mathf.Pow(PMBGTws[k], 1.5849f);
        }
    }
}
