/// <summary>
/// The state of a permission the app asks the user for (microphone, video capture, photo gallery).
/// The values follow the order of the iOS authorization status that the native side hands back.
/// </summary>
public enum PermissionStatus
{
	NotDetermined,
	Restricted,
	Denied,
	Authorized
}
