namespace Privaren.Networking
{
    using System;
    using System.Collections.Generic;
    using BestHTTP;
    using BestHTTP.Authentication;

    /// <summary>
    /// Data that can be used to make an HTTP request
    /// </summary>
    public interface IRequestData
	{
		/// <summary>
		/// The URL of this HTTP request
		/// </summary>
		Uri Uri { get; }

		/// <summary>
		/// The <see cref="HTTPMethod"/> of this HTTP request (e.g. GET, POST, PUT, DELETE, PATCH)
		/// </summary>
		HTTPMethod Method { get; }

		/// <summary>
		/// An <see cref="IEnumerator"/> of key-value pairs defining headers of the HTTP request
		/// </summary>
		IEnumerable<KeyValuePair<string, string>> Headers { get; }

		/// <summary>
		/// The <see cref="byte"/> data to send with the HTTP request
		/// </summary>
		byte[] Data { get; }

		/// <summary>
		/// Preset <see cref="Credentials"/>
		/// </summary>
		Credentials Credentials { get; }
	}
}
