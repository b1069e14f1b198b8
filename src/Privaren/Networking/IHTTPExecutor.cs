namespace Privaren.Networking
{
    using UniRx;

    /// <summary>
    /// A service for executing HTTP requests. This is a convenient <c>C#</c> wrapper around an HTTP library.
    /// </summary>
    public interface IHTTPExecutor
	{
		/// <summary>
		/// Make a HTTP request that will deserialize the result into a specific C# class
		/// </summary>
		/// <typeparam name="T">The return type of the request</typeparam>
		/// <param name="request">The request data</param>
		/// <param name="progress">An optional <see cref="IProgress"/> to keep track of the request's progress</param>
		/// <returns>An <see cref="IObservable"/> yielding an <see cref="ObjectResponse{T}"/> when a request has completed</returns>
		IObservable<ObjectResponse<T>> RequestJson<T>(IRequestData request, IProgress<float> progress = null);

		/// <summary>
		/// Make a HTTP request that will download to memory
		/// </summary>
		/// <param name="request">The request data</param>
		/// <param name="progress">An optional <see cref="IProgress"/> to keep track of the request's progress</param>
		/// <returns>An <see cref="IObservable"/> yielding an <see cref="ByteResponse"/> when a request has completed</returns>
		/// <remarks>Do not use this if you intend to download a large file</remarks>
		IObservable<ByteResponse> RequestBytes(IRequestData request, IProgress<float> progress = null);

		/// <summary>
		/// Make a HTTP request that will download to a file
		/// </summary>
		/// <param name="request">The request data</param>
		/// <param name="progress">An optional <see cref="IProgress"/> to keep track of the request's progress</param>
		/// <returns>An <see cref="IObservable"/> yielding an <see cref="FileResponse"/> when a request has completed</returns>
		/// <remarks>Prefer this method for large files, for performance reasons</remarks>
		IObservable<Download> DownloadFile(IRequestData request, IProgress<float> progress = null);

		/// <summary>
		/// Make a HTTP request that will download an image file and convert it in-memory to <see cref="UnityEngine.Texture2D"/>
		/// </summary>
		/// <param name="request">The request data</param>
		/// <param name="progress">An optional <see cref="IProgress"/> to keep track of the request's progress</param>
		/// <returns>An <see cref="IObservable"/> yielding an <see cref="UnityEngine.Texture2D"/> when a request has completed</returns>
		/// <remarks>Do not use this if you intend to download a large file</remarks>
		IObservable<UnityEngine.Texture2D> DownloadImage(IRequestData request, IProgress<float> progress = null);
    }
}
