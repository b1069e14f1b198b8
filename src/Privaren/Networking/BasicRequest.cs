namespace Privaren.Networking
{
    using System;
    using System.Collections.Generic;
    using BestHTTP;
    using BestHTTP.Authentication;

    /// <summary>
    /// A basic <see cref="IRequestData"/> implementation
    /// </summary>
    public class BasicRequest : IRequestData
	{
		/// <summary>
		/// Create a new basic HTTP request from a <see cref="string"/> URL
		/// </summary>
		/// <param name="url">Url of the request</param>
		/// <param name="method">HTTP method</param>
		/// <param name="data">Data (if any) to send with this request</param>
		public BasicRequest(string url, HTTPMethod method = HTTPMethod.Get, byte[] data = null) : this(new Uri(url), method, data) { }

		/// <summary>
		/// Create a new basic HTTP request from a <see cref="string"/> URL
		/// </summary>
		/// <param name="uri">The <see cref="Uri"/> of the request</param>
		/// <param name="method">HTTP method</param>
		/// <param name="data">Data (if any) to send with this request</param>
		public BasicRequest(Uri uri, HTTPMethod method = HTTPMethod.Get, byte[] data = null) : this(uri, method, data, null, null) { }

		/// <summary>
		/// Builder.Headers is passed by reference, so later changes to the builder's headers also
		/// show up on this request.
		/// </summary>
		internal BasicRequest(string url, GenericParameterBuilder builder) : this(
			new Uri(url),
			builder.Method,
			builder.Data,
			builder.Headers,
			builder.Credentials) { }

		private BasicRequest(Uri uri, HTTPMethod method = HTTPMethod.Get, byte[] data = null, IDictionary<string, string> headers = null, Credentials credentials = null)
		{
			Uri = uri;
			Method = method;
			Data = data;
			// A missing header collection is replaced with an empty one, so Headers is never null
			// for this class.
			Headers = headers ?? new Dictionary<string, string>();
			Credentials = credentials;
		}

		/// <summary>
		/// The URL of this HTTP request
		/// </summary>
		public Uri Uri { get; private set; }

		/// <summary>
		/// The <see cref="HTTPMethod"/> of this HTTP request (e.g. GET, POST, PUT, DELETE, PATCH)
		/// </summary>
		public HTTPMethod Method { get; private set; }

		/// <summary>
		/// An <see cref="IEnumerator"/> of key-value pairs defining headers of the HTTP request
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> Headers { get; private set; }

		/// <summary>
		/// The byte data to send with the HTTP request
		/// </summary>
		public byte[] Data { get; private set; }

		/// <summary>
		/// Preset <see cref="Credentials"/>
		/// </summary>
		public Credentials Credentials { get; private set; }
	}
}
