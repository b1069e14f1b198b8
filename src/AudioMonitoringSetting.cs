/// <summary>
/// Two audio monitoring choices: the default setting or a calibrated one.
/// </summary>
public enum AudioMonitoringSetting 
{
	Default,
	Calibrated
}
