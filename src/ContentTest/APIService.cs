using Newtonsoft.Json;
using System;
using BestHTTP;
using BestHTTP.Authentication;
using UnityEngine;
using UniRx;
using Privaren.Networking;
using Networking;

namespace ContentTest
{
	public class APIService : ApiServiceBase
	{
		/// <summary>
		/// Login with the specified credentials
		/// </summary>
		public IObservable<ApiResponse> Login(string clientId, string clientSecret)
		{
			// Observable.Create runs per subscription, so each subscriber sends its own login
			// request.
			return Observable.Create<ApiResponse>(observer =>
			{
				var request = new ApiRequest("/profile", HTTPMethods.Post, null, true);

				// Set authentication if given
				if (!string.IsNullOrEmpty(clientId) && !string.IsNullOrEmpty(clientSecret))
				{
					// Basic credentials are attached only when both id and secret are non-empty.
					request.Credentials = new Credentials(AuthenticationTypes.Basic, clientId, clientSecret);
				}
				
				// pass the UTC offset for the local time zone,
				// such that the content you see will correspond to that time zone
				var timeZone = System.TimeZone.CurrentTimeZone;
				// TimeSpan formatting gives, for example, -05:00:00 for five hours behind UTC.
				// "n/a" is sent only when no time zone is available.
				request.AddParameter("utc_offset", timeZone?.GetUtcOffset(DateTime.Now).ToString() ?? "n/a");
				
				// add authorization header to any script requests
				OAuthManager.SignRequest(request);

				// A single response value is emitted, then the stream completes.
				request.Execute(response=>{
					observer.OnNext(response);
					observer.OnCompleted();
				});

				// Dispose request if the subscriber is disposed
				return Disposable.FromAction(request.Abort);
			});
		}

		/// <summary>
		/// Attempt to login based on the token stored on this device
		/// </summary>
		public void LoginExistingUser(Action<bool> onComplete)
		{
			// Only the success flag reaches the caller; the error code is dropped.
			OAuthManager.TrySilentLogin((success, errorCode) => { onComplete(success); });
		}

		/// <summary>
		/// Logout and reset the authentication token.
		/// </summary>
		public void Logout(Action<bool> onComplete)
		{
			OAuthManager.Logout(onComplete);
		}
	}
}
