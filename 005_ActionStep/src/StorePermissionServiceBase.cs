using UniRx;

/// <summary>
/// The app's permissions as one platform's native service answers them: a subclass asks the
/// platform in For, RequestPermissionFor and OpenApplicationSettings; the fixed-type members ask
/// those for their permission.
/// </summary>
public abstract class StorePermissionServiceBase : IPermissions
{
	public PermissionStatus ForMicrophone { get { return For(PermissionType.Microphone); } }
	public PermissionStatus ForVideoCapture { get { return For(PermissionType.VideoCapture); } }
	public PermissionStatus ForSystemPhotoGallery { get { return For(PermissionType.SystemPhotoGallery); } }

	public abstract PermissionStatus For(PermissionType permission);

	public IObservable<PermissionStatus> RequestPermissionForMicrophone() { return RequestPermissionFor(PermissionType.Microphone); }
	public IObservable<PermissionStatus> RequestPermissionForVideoCapture() { return RequestPermissionFor(PermissionType.VideoCapture); }
	public IObservable<PermissionStatus> RequestPermissionForSystemPhotoGallery() { return RequestPermissionFor(PermissionType.SystemPhotoGallery); }

	public abstract IObservable<PermissionStatus> RequestPermissionFor(PermissionType permission);

	public abstract void OpenApplicationSettings();
}
