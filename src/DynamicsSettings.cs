/// <summary>
/// Holds a decibel threshold plus attack and release times in milliseconds.
/// </summary>
internal struct DynamicsSettings {
    public float thresholdDB;

    public float attackMs;

    public float releaseMs;
}
