using UniRx;

/// <summary>
/// Each file action reports its outcome through an observable, not a return value.
/// </summary>
public interface ICameraRoll
{
	IObservable<dcPeGEB> SaveFileToPhotoGallery(string filePath);
	IObservable<dcPeGEB> DiscardFile(string filePath);
	IObservable<dcPeGEB> LaunchShareModalForFile(string filePath);
}
