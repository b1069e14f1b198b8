/*
 * Sends permission events to AnalyticsTracker: requests, results, retry dialogs and opening the
 * app settings. The permission and status go in as enum names under string keys. Each event passes
 * the same two true flags.
 */
using System.Collections.Generic;

public class StorePermissionsAnalyticsService : IPermissionAnalytics
{
	public void TrackPermissionRequested(PermissionType permission) {
		var parameters = new Dictionary<string, object> { { "permission", permission.ToString() } };
		AnalyticsTracker.TrackEvent("Permission Requested", parameters, true, true);
	}

	public void TrackPermissionRequestResult(PermissionType permission, PermissionStatus status) {
		var parameters = new Dictionary<string, object> { { "permission", permission.ToString() }, {"status", status.ToString()} };
		AnalyticsTracker.TrackEvent("Permission Request Result", parameters, true, true);
	}

	public void TrackPermissionRetryDialog(PermissionType permission) {
		var parameters = new Dictionary<string, object> { { "permission", permission.ToString() } };
		AnalyticsTracker.TrackEvent("Permission Request Retry", parameters, true, true);	
	}

	public void TrackOpenApplicationSettings() {
		// Opening the settings is logged with a null parameter set, since no permission is
		// involved.
		AnalyticsTracker.TrackEvent("Open App Native Settings", null, true, true);
	}
}
