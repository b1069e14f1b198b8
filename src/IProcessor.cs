public interface IProcessor<TParameters> {
    /// <summary>
    /// Returns an int count; the data slice may be changed in place.
    /// </summary>
    int Process(ArraySlice data, TParameters parameters);
}

/// <summary>
/// A processor that takes no parameters.
/// </summary>
public interface IProcessor : IProcessor<NoParameters> {
}
