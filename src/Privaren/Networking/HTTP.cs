namespace Privaren.Networking
{
	using UniRx;

	/// <summary>
	/// <para>
	/// A convenient API to make HTTP requests using <see cref="IObservable"/>s.
	/// </para>
	/// <para>Unless stated otherwise, errors will be passed down via <see cref="IObserver"/>s <code>OnError</code> method.</para>
	/// </summary>
	public static class HTTP
	{
		/// <summary>
		/// Every extension method below goes through this single shared executor instance.
		/// </summary>
		private static IHTTPExecutor executor = new BasicHTTPExecutor();

		/// <summary>
		/// Make a HTTP request that will deserialize the result into a specific C# class
		/// </summary>
		/// <typeparam name="T">The return type of the request</typeparam>
		/// <param name="self">The request data</param>
		/// <param name="progress">An optional <see cref="IProgress"/> to keep track of the request's progress</param>
		/// <returns>An <see cref="IObservable"/> yielding an <see cref="ObjectResponse{T}"/> when a request has completed</returns>
		public static IObservable<ObjectResponse<T>> RequestJson<T>(this IRequestData self, IProgress<float> progress = null)
		{
			// The request only starts when the observable is subscribed. Each new subscription
			// sends a new request, and disposing the subscription aborts an unfinished one.
			return executor.RequestJson<T>(self, progress);
		}

		/// <summary>
		/// Make a HTTP request that will download to memory
		/// </summary>
		/// <param name="self">The request data</param>
		/// <param name="progress">An optional <see cref="IProgress"/> to keep track of the request's progress</param>
		/// <returns>An <see cref="IObservable"/> yielding an <see cref="ByteResponse"/> when a request has completed</returns>
		/// <remarks>Do not use this if you intend to download a large file</remarks>
		public static IObservable<ByteResponse> RequestBytes(this IRequestData self, IProgress<float> progress = null)
		{
			// The whole body is buffered in memory as a byte array before it is delivered, so
			// memory use grows with the response size.
			return executor.RequestBytes(self, progress);
		}

		/// <summary>
		/// Make a HTTP request that will download to a file
		/// </summary>
		/// <param name="self">The request data</param>
		/// <param name="progress">An optional <see cref="IProgress"/> to keep track of the request's progress</param>
		/// <returns>An <see cref="IObservable"/> yielding an <see cref="FileResponse"/> when a request has completed</returns>
		/// <remarks>Prefer this method for large files, for performance reasons</remarks>
		public static IObservable<Download> DownloadFile(this IRequestData self, IProgress<float> progress = null)
		{
			// The body is streamed into BestHTTP's cache and is not kept in memory. The result
			// points to the cached file.
			return executor.DownloadFile(self, progress);
		}

		/// <summary>
		/// Make a HTTP request that will download an image file and convert it in-memory to <see cref="UnityEngine.Texture2D"/>
		/// </summary>
		/// <param name="self">The request data</param>
		/// <param name="progress">An optional <see cref="IProgress"/> to keep track of the request's progress</param>
		/// <returns>An <see cref="IObservable"/> yielding an <see cref="UnityEngine.Texture2D"/> when a request has completed</returns>
		/// <remarks>Do not use this if you intend to download a large file</remarks>
		public static IObservable<UnityEngine.Texture2D> DownloadImage(this IRequestData self, IProgress<float> progress = null)
		{
			// The texture is created from the in-memory body, so the whole image is buffered
			// first, as with RequestBytes.
			return executor.DownloadImage(self, progress);
		}
	}
}
