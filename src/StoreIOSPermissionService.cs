/*
 * Bridges permission checks to native iOS code through P/Invoke. Status queries call the native
 * getter directly. A request first registers this object as the static instance and builds an
 * observable over a private event, filtered to the requested permission. It then logs the request
 * to analytics and passes native code a static callback. When native code answers, the callback
 * raises the event on the stored instance, which completes the matching observable, and then logs
 * the result.
 */
using System;
using System.Runtime.InteropServices;
using AOT;
using UniRx;
using UnityEngine;
using Zenject;
using Observable = UniRx.Observable;
using Permission = PermissionType;

public class StoreIOSPermissionService : PermissionsProvider
{
    /// <summary>
    /// Native code can only call back into a static method, so the callback reaches the service
    /// through this field. The field holds whichever service made the latest request.
    /// </summary>
    private static StoreIOSPermissionService instance;

    private readonly IPermissionAnalytics permissionsAnalyticsService;
    
    private delegate void IOSPermissionCallback(Permission permission, PermissionStatus status);
    
    [DllImport("__Internal")]
    private static extern void IOSOpenApplicationSettings();
    
    [DllImport("__Internal")]
    private static extern PermissionStatus IOSGetPermissionStatus(Permission permission);
    
    [DllImport("__Internal")]
    private static extern void IOSRequestPermission(Permission permission, IOSPermissionCallback callback);

    private event Action<IOSPermissionCallbackArgs> permissionReceived;

    [Inject]
    public StoreIOSPermissionService(IPermissionAnalytics permissionsAnalyticsService)
    {
        this.permissionsAnalyticsService = permissionsAnalyticsService;
    }

    public override PermissionStatus For(Permission permission) => IOSGetPermissionStatus(permission);

    public override IObservable<PermissionStatus> RequestPermissionFor(Permission permission)
    {
        // Set before the native call so that the static callback can find this service when the
        // answer arrives.
        instance = this;
        var permissionReceived = Observable.FromEvent<IOSPermissionCallbackArgs>(
            attach => this.permissionReceived += attach,
            detach => this.permissionReceived -= detach
        );
        IObservable<PermissionStatus> permissionRequestResult =
            permissionReceived
                .Where(args => args.Permission == permission)
                .Take(1)
                .Select(args => args.Status);
        
        permissionsAnalyticsService.TrackPermissionRequested(permission);
        IOSRequestPermission(permission, OnIOSPermissionCallback);

        return permissionRequestResult;
    }

    public override void OpenApplicationSettings()
    {
        permissionsAnalyticsService.TrackOpenApplicationSettings();
        IOSOpenApplicationSettings();
    }

    /// <summary>
    /// Marks the static method so that native code can call it as a function pointer under
    /// ahead-of-time compilation.
    /// </summary>
    [MonoPInvokeCallback(typeof(IOSPermissionCallback))]
    private static void OnIOSPermissionCallback(Permission permission, PermissionStatus status)
    {
        if (instance == null)
            return;
        // With no subscribed handler the answer is dropped, and its result is not sent to
        // analytics either.
        if (instance.permissionReceived == null)
            return;
        var args = new IOSPermissionCallbackArgs(permission, status);
        instance.permissionReceived(args);
        instance.permissionsAnalyticsService.TrackPermissionRequestResult(args.Permission, args.Status);
    }

    #region Private types
    
    /// <summary>
    /// Carries one native answer through the event so that subscribers can filter on its
    /// permission.
    /// </summary>
    private struct IOSPermissionCallbackArgs
    {
        public readonly Permission Permission;
        public readonly PermissionStatus Status;
        
        public IOSPermissionCallbackArgs(Permission permission, PermissionStatus status)
        {
            Permission = permission;
            Status = status;
        }
    }
    
    #endregion
}
