/// <summary>
/// Permission kinds; Unknown is -1, so Microphone starts at zero.
/// </summary>
public enum PermissionType
{
	Unknown = -1,
	Microphone,
	VideoCapture,
	SystemPhotoGallery
}
