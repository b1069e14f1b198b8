/// <summary>
/// Window function choices; Hanning and Hann are separate members.
/// </summary>
public enum WindowFunctionType { Hamming, Hanning, Hann }
