/// <summary>
/// Which gain and volume ranges a preset works in: the nominal ones, or the ones for an input whose
/// level has been calibrated.
/// </summary>
public enum Calibration
{
    Default,
    Calibrated
}
