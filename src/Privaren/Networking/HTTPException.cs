namespace Privaren.Networking
{
	using System;

	/// <summary>
	/// An exception that will be thrown if an HTTP request yields an error
	/// </summary>
	public class HTTPException : Exception
	{
		/// <summary>
		/// The requested <see cref="Uri"/>
		/// </summary>
		public readonly Uri Uri;

		/// <summary>
		/// The returned HTTP status code
		/// </summary>
		public readonly int Status;

		/// <summary>
		/// Create a new <see cref="HTTPException"/>
		/// </summary>
		/// <param name="uri">The requested <see cref="Uri"/></param>
		/// <param name="status">The returned HTTP status code</param>
		/// <param name="message">The message of the error</param>
		/// <param name="innerException">An optional inner exception</param>
		public HTTPException(Uri uri, int status, string message, Exception innerException = null) : base($"{status} ({message}) (Uri: {uri})", innerException)
		{
			// The base message already embeds status and URI, formatted as "status (message) (Uri:
			// uri)". These fields let callers branch without parsing it.
			Uri = uri;
			Status = status;
		}
	}
}
