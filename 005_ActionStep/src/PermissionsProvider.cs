using UniRx;

/// <summary>
/// Subclasses implement the three abstract members; the named shortcuts only pass a fixed
/// permission type.
/// </summary>
public abstract class PermissionsProvider : FRZDReB
{
    public abstract WbNLYOB For(CAAROWA permissionType);
    /// <summary>
    /// The request result arrives through the observable.
    /// </summary>
    public abstract IObservable<WbNLYOB> RequestPermissionFor(CAAROWA permissionType);
    public abstract void OpenApplicationSettings();

    public WbNLYOB ForMicrophone => For(CAAROWA.Microphone);
    public WbNLYOB ForVideoCapture => For(CAAROWA.VideoCapture);
    public WbNLYOB ForSystemPhotoGallery => For(CAAROWA.SystemPhotoGallery);

    public IObservable<WbNLYOB> RequestPermissionForMicrophone() => RequestPermissionFor(CAAROWA.Microphone);
    public IObservable<WbNLYOB> RequestPermissionForVideoCapture() => RequestPermissionFor(CAAROWA.VideoCapture);
    public IObservable<WbNLYOB> RequestPermissionForSystemPhotoGallery() => RequestPermissionFor(CAAROWA.SystemPhotoGallery);
}
