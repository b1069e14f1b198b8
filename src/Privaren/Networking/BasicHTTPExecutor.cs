/*
 * Turns IRequestData into cold UniRx observables backed by BestHTTP requests. Each public method
 * gives MakeObservable a callback factory from WhenFinished that maps a finished HTTPResponse to
 * its result type. MakeObservable builds, customizes and sends one HTTPRequest per subscription
 * and returns a disposable that cancels it. The finish callback turns the request state into
 * OnNext/OnCompleted or OnError, and hands timing to RequestStats for finished requests.
 */
namespace Privaren.Networking
{
    using System;
    using BestHTTP;
    using BestHTTP.Caching;
    using UniRx;
    using UnityEngine;

    /// <summary>
    /// A simple implementation of <see cref="IHTTPExecutor"/> using HTTP via <see cref="BestHTTP"/>
    /// </summary>
    public class BasicHTTPExecutor : IHTTPExecutor
	{
		/// <summary>
		/// Builds the BestHTTP finish callback for one subscription; the token and start time come
		/// from MakeObservable so the callback can ignore cancelled requests and report timing.
		/// </summary>
		private delegate OnRequestFinishedDelegate CallbackFactory<T>(IObserver<T> observer, ICancelable cancellationToken, TimeSpan requestTime);

		/// <inheritdoc />>
		public IObservable<ObjectResponse<T>> RequestJson<T>(IRequestData request, IProgress<float> progress = null)
		{
			return MakeObservable(
				request, progress,
				WhenFinished<ObjectResponse<T>>(
					httpResponse => JsonDeserialize.DeserializeBytes<T>(httpResponse.Data, request.Uri, httpResponse.StatusCode)
				)
			);
		}

		/// <inheritdoc />>
		public IObservable<ByteResponse> RequestBytes(IRequestData request, IProgress<float> progress = null)
		{
			return MakeObservable(
				request, progress,
				WhenFinished(
					httpResponse => new ByteResponse(httpResponse.Data, httpResponse.StatusCode)
				)
			);
		}

		/// <inheritdoc />>
		public IObservable<Download> DownloadFile(IRequestData request, IProgress<float> progress = null)
		{
			return MakeObservable(
				request, progress,
				WhenFinished(
					httpResponse => new Download(httpResponse.CacheFileInfo)
				),
				httpRequest => {
					// The body is kept only in the cache file, not in memory, which is why the
					// result is built from CacheFileInfo rather than Data.
					httpRequest.CacheOnly = true;
					httpRequest.UseStreaming = true;
				}
			);
		}

		/// <inheritdoc />>
		public IObservable<Texture2D> DownloadImage(IRequestData request, IProgress<float> progress = null)
		{
			return MakeObservable(
				request, progress,
				WhenFinished(httpResponse => httpResponse.DataAsTexture2D)
			);
		}

		static Action<HTTPRequest> ProgressReporting(IProgress<float> progress)
		{
			if (progress is null) return null;
			return httpRequest => {
				httpRequest.OnProgress += (_, a, b) => {
					// A total of zero is reported as 0 instead of dividing by it; otherwise, e.g.,
					// 512 of 2048 bytes reports 0.25.
					if (b == 0)
					{
						progress.Report(0);
					}
					else
					{
						progress.Report((float) a / b);
					}
				};
			};
		}

		static IObservable<T> MakeObservable<T>(
			IRequestData request,
			IProgress<float> progress,
			CallbackFactory<T> callbackFactory,
			Action<HTTPRequest> requestCustomizer = null)
		{
			// Everything below runs per subscription, so subscribing twice sends two requests, and
			// requestTime marks the subscription, not the call that built the observable.
			return Observable.Create<T>(observer => {
				var requestTime = DateTime.UtcNow.ToTimeSpanSinceEpoch();
				BooleanDisposable cancellationToken = new BooleanDisposable();
				// The cast requires HTTPMethod and HTTPMethods to share numeric values.
				HTTPRequest req = new HTTPRequest(
					request.Uri,
					(HTTPMethods)request.Method,
					callbackFactory(observer, cancellationToken, requestTime)
				) { Credentials = request.Credentials };

				// Either hook may be null; the combination is applied before headers are added and
				// before Send.
				Functional.Then(ProgressReporting(progress), requestCustomizer)?.Invoke(req);

				if (request.Headers != null) {
					foreach (var kvp in request.Headers) {
						req.AddHeader(kvp.Key, kvp.Value);
					}
				}

				req.RawData = request.Data;
				req.Send();

				// Disposing sets the token first, so a callback that arrives after Abort returns
				// without signalling the observer.
				return global::Disposable.FromAction(() => {
					cancellationToken.Dispose();
					if (req.State < HTTPRequestStates.Finished) req.Abort();
				});
			});
		}

		static CallbackFactory<T> WhenFinished<T>(Func<HTTPResponse, T> resultFactory)
		{
			return (observer, cancellationToken, requestTime) => (_, response) => {
				try {
					if (cancellationToken.IsDisposed) {
						return;
					}

					switch (_.State) {
						case HTTPRequestStates.Finished:
							// Only finished requests feed latency stats; a non-success status is
							// still measured before it becomes OnError.
							RequestStats.CalculateNetworkStats(_, requestTime);
							if (response.IsSuccess) {
								observer.OnNext(resultFactory(response));
								observer.OnCompleted();
							} else {
								observer.OnError(new HTTPException(_.Uri, response.StatusCode, response.Message));
							}

							break;
						case HTTPRequestStates.Aborted:
							observer.OnError(new OperationCanceledException("HTTP request was aborted"));
							break;
						case HTTPRequestStates.Error:
							// In the Error state there may be no response, so the status falls
							// back to -1 and the message to "No response".
							observer.OnError(new HTTPException(_.Uri, response?.StatusCode ?? -1, response?.Message ?? "No response", _.Exception));
							break;
						case HTTPRequestStates.ConnectionTimedOut:
							observer.OnError(new TimeoutException("Connection timed out!"));
							break;
						case HTTPRequestStates.TimedOut:
							observer.OnError(new TimeoutException("Processing the request timed out!"));
							break;
					}
				}
				catch (Exception exception) {
					// Failures thrown by resultFactory, such as the 415 HTTPException from JSON
					// deserialization, also end the sequence through OnError.
					observer.OnError(exception);
				}
			};
		}
	}
}
