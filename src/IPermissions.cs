/*
 * Permission queries and requests for the microphone, video capture and the photo gallery. Current
 * status is read at once as a property. A request instead completes through a UniRx observable of
 * the resulting PermissionStatus, and any type can also be chosen by PermissionType.
 */
using UniRx;

public interface IPermissions
{
	PermissionStatus ForMicrophone { get; }
	PermissionStatus ForVideoCapture { get; }
	PermissionStatus ForSystemPhotoGallery { get; }

	PermissionStatus For(PermissionType permissionType);

	IObservable<PermissionStatus> RequestPermissionForMicrophone();
	IObservable<PermissionStatus> RequestPermissionForVideoCapture();
	IObservable<PermissionStatus> RequestPermissionForSystemPhotoGallery();
	IObservable<PermissionStatus> RequestPermissionFor(PermissionType permissionType);
	void OpenApplicationSettings();
}
