/*
 * Base for platform permissions: subclasses implement status lookup, requesting and opening
 * settings. The per-permission members here forward to those abstract methods with a fixed
 * PermissionType.
 */
using UniRx;

public abstract class PermissionsProvider : IPermissions
{
    public abstract PermissionStatus For(PermissionType permissionType);
    public abstract IObservable<PermissionStatus> RequestPermissionFor(PermissionType permissionType);
    public abstract void OpenApplicationSettings();

    /// <summary>
    /// Each property calls For on every read, so no status is cached.
    /// </summary>
    public PermissionStatus ForMicrophone => For(PermissionType.Microphone);
    public PermissionStatus ForVideoCapture => For(PermissionType.VideoCapture);
    public PermissionStatus ForSystemPhotoGallery => For(PermissionType.SystemPhotoGallery);

    public IObservable<PermissionStatus> RequestPermissionForMicrophone() => RequestPermissionFor(PermissionType.Microphone);
    public IObservable<PermissionStatus> RequestPermissionForVideoCapture() => RequestPermissionFor(PermissionType.VideoCapture);
    public IObservable<PermissionStatus> RequestPermissionForSystemPhotoGallery() => RequestPermissionFor(PermissionType.SystemPhotoGallery);
}
