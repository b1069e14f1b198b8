/*
 * Camera roll actions on a file path (saving to the photo gallery, discarding, or opening a share
 * modal), each reporting its outcome through a UniRx observable.
 */
using UniRx;

public interface ICameraRoll
{
	IObservable<NativePluginSingleArgResult> SaveFileToPhotoGallery(string filePath);
	IObservable<NativePluginSingleArgResult> DiscardFile(string filePath);
	IObservable<NativePluginSingleArgResult> LaunchShareModalForFile(string filePath);
}
