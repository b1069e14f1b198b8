using System;

/// <summary>
/// UGCAudioLink contains some metadata associated to a loaded
/// audio file.
/// </summary>
public abstract class UGCAudioLink : IDisposable
{
	public AudioLink.TrackInfo? MetaData { get; protected set; }

	public abstract TimeSpan Duration { get; }

	public abstract void Dispose();

	protected UGCAudioLink()
	{
	}
	
	/// <summary>
	/// Dispose can run from this finalizer as well as from explicit calls, so implementations must
	/// tolerate being called more than once.
	/// </summary>
	~UGCAudioLink()
	{
		this.Dispose();
	}
}
