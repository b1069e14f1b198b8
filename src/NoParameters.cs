/// <summary>
/// The parameter type of processors that take no parameters; callers pass null.
/// </summary>
public sealed class NoParameters {
    private NoParameters() {
    }
}
