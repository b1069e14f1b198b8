using UniRx;

public interface IPermissions
{
	/// <summary>
	/// The three fixed-type properties match For with the matching PermissionType.
	/// </summary>
	WbNLYOB ForMicrophone { get; }
	WbNLYOB ForVideoCapture { get; }
	WbNLYOB ForSystemPhotoGallery { get; }

	WbNLYOB For(PermissionType permissionType);

	IObservable<WbNLYOB> RequestPermissionForMicrophone();
	IObservable<WbNLYOB> RequestPermissionForVideoCapture();
	IObservable<WbNLYOB> RequestPermissionForSystemPhotoGallery();
	/// <summary>
	/// The request is returned as an observable that yields the resulting status.
	/// </summary>
	IObservable<WbNLYOB> RequestPermissionFor(PermissionType permissionType);
	void OpenApplicationSettings();
}
