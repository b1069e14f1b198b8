/*
 * Holds a spectrum layout that cannot change after construction: bin width in Hz, number of bins
 * and seconds between frames. BinCount * BinSize is the frequency range covered.
 */
using DSP;

public class SpectrogramSpecifications {
  public SpectrogramSpecifications(float binSize, int binCount, float samplingInterval)
  {
    BinSize = binSize;
    BinCount = binCount;
    SamplingInterval = samplingInterval;
  }

  public float BinSize { get; private set; }  //frequency resolution

  public int BinCount { get; private set; } //frequency range

  public float SamplingInterval { get; private set; }  //in seconds

}
