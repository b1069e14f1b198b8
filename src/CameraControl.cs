using System;
using UniRx;
using Zenject;

/// <summary>
/// Camera control object that is used to pass camera control behaviours to the facade object.
/// </summary>
public class CameraControl
{
	private readonly IObserver<TimeSpan> _cameraOffsetObserver;
    private readonly IObserver<bool> _cameraStoppedObserver;
    private readonly IObserver<bool> _timingTextVisibilityObserver;

    public CameraControl(IObserver<bool> cameraStoppedObserver, IObserver<TimeSpan> cameraOffsetObserver, IObserver<bool> timingTextVisibilityObserver)
    {
        _cameraStoppedObserver = cameraStoppedObserver;
		_cameraOffsetObserver = cameraOffsetObserver;
        _timingTextVisibilityObserver = timingTextVisibilityObserver;
    }
    
    /// <summary>
    /// Set camera stopped flag.
    /// </summary>
    /// <param name="isStopped"> stopped flag. true on stopped </param>
    public void SetCameraStopped(bool isStopped)
    {
        _cameraStoppedObserver.OnNext(isStopped);
        // Timing texts are disabled exactly while the camera is stopped, since the same flag feeds
        // both streams.
        _timingTextVisibilityObserver.OnNext(isStopped);
    }

	/// <summary>
	/// Sets the new camera offset value.
	/// </summary>
	/// <param name="offset">Offset.</param>
	public void SetCameraOffset(TimeSpan offset)
	{
		_cameraOffsetObserver.OnNext (offset);
	}
    
    /// <summary>
    /// Make the camera jump to where it was originally told to.
    /// Reset jump, stop.
    /// </summary>
    public void ResetAll()
    {
        // Clears any jump offset before resuming scrolling, which also re-enables timing texts.
        _cameraOffsetObserver.OnNext(TimeSpan.Zero);
        SetCameraStopped(false);
    }
}
