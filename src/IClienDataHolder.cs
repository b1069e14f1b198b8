/// <summary>
/// Exposes a ClientDataContainer through a read-only property for implementers.
/// </summary>
public interface IClienDataHolder 
{
    ClientDataContainer ClientData { get; }
}
