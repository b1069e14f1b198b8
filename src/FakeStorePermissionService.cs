/*
 * Supplies permission answers for runs without native permission code. Outside the editor every
 * status query reports Authorized. In the editor it returns one of three stored per-permission
 * statuses. Every request emits Authorized at once.
 */
using UniRx;
using UnityEngine;
using Permission = PermissionType;

public class FakeStorePermissionService : PermissionsProvider
{
	private PermissionStatus micPermissionStatus;
	private PermissionStatus photoGalleryPermissionStatus;
	private PermissionStatus videoCapturePermissionStatus;
	private Permission permission;

	public FakeStorePermissionService() {
	}

	public override PermissionStatus For(Permission permission) {

		if (!PlatformDefines.Editor) {
			return PermissionStatus.Authorized;
		}

		this.permission = permission;

		switch (permission) {
			case Permission.Microphone:
				return this.micPermissionStatus;
			case Permission.SystemPhotoGallery:
				return this.photoGalleryPermissionStatus;
			case Permission.VideoCapture:
				return this.videoCapturePermissionStatus;
			default:
				// Only the three listed permission types have stored statuses; any other type
				// throws here.
				throw new System.NotImplementedException();
		}
	}

	public override IObservable<PermissionStatus> RequestPermissionFor(Permission permission) {
		// Emits one value and completes as soon as it is subscribed, with no prompt shown.
		return Observable.Return(PermissionStatus.Authorized);
	}

	public override void OpenApplicationSettings() { }

}
