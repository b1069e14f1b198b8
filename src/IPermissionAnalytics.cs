/// <summary>
/// Tracks permission requests and their results, retry dialogs, and the opening of application
/// settings.
/// </summary>
public interface IPermissionAnalytics
{
	void TrackPermissionRequested(PermissionType permissionType);
	void TrackPermissionRequestResult(PermissionType permissionType, PermissionStatus result);
	void TrackPermissionRetryDialog(PermissionType permissionType);
	void TrackOpenApplicationSettings();
}
