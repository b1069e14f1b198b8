namespace Privaren.Networking
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using BestHTTP;
	using BestHTTP.Authentication;
	using Newtonsoft.Json;

	/// <summary>
	/// A custom <see cref="IRequestData"/> implementation designed for API requests.
	/// <para><c>YSAPIRequest</c> will automatically append API parameters specified in <see cref="YSAPISettings"/>.</para>
	/// </summary>
	public class YSAPIRequest : IRequestData
	{
		/// <summary>
		/// Provides a <see cref="Func{TResult}"/> that generates a collection of <see cref="KeyValuePair{TKey, TValue}"/>
		/// representing upcoming HTTP request parameters.
		///
		/// <para>
		/// For <see cref="HTTPMethod.Get"/>, these will be appended to the the URL,
		/// e.g. via <code>UrlComplete.GetURLAppendParams()</code>.
		/// </para>
		///
		/// <para>
		/// For <see cref="HTTPMethod.Post"/>, <see cref="HTTPMethod.Put"/>,
		/// <see cref="HTTPMethod.Delete"/>, <see cref="HTTPMethod.Patch"/>
		/// these will be appended to the request data.
		/// </para>
		/// </summary>
		public static Func<IEnumerable<KeyValuePair<string, object>>> ExtraParameters;

		/// <summary>
		/// Create a new basic HTTP request from a string URL
		/// </summary>
		/// <param name="uri">URI of the HTTP request</param>
		/// <param name="method">HTTP method</param>
		public YSAPIRequest(string uri, HTTPMethod method = HTTPMethod.Get) : this(
			new UrlBuilder(YSAPISettings.ApiAddress, uri), method) { }

		internal YSAPIRequest(string uri, APIParameterBuilder builder) : this(
			new UrlBuilder(YSAPISettings.ApiAddress, uri, builder.UriParameters, builder.UriSegments),
			builder.Method,
			builder.Parameters,
			builder.Headers,
			builder.Credentials) { }

		private YSAPIRequest(
			UrlBuilder urlBuilder,
			HTTPMethod method = HTTPMethod.Get,
			IDictionary<string, object> parameters = null,
			IDictionary<string, string> headers = null,
			Credentials credentials = null)
		{
			this.Method = method;

			// ExtraParameters must be set before any request is built, because it is invoked here
			// unconditionally and a null delegate throws. It is invoked once when there are no
			// parameters and once otherwise.
			var upcomingPayload = parameters?.MergeWith(ExtraParameters()) ?? ExtraParameters();

			// GET puts all parameters, including the extras, into the query. Other methods use the
			// plain URL through the implicit conversion.
			Uri = Method == HTTPMethod.Get ? urlBuilder.ToUriWithExtraParameters(upcomingPayload) : urlBuilder;
			if (Method != HTTPMethod.Get)
			{
				var payloadDictionary = upcomingPayload.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

				// The builder's own parameters and the extras are serialized together into the body.
				var json = JsonConvert.SerializeObject(payloadDictionary);
				Data = System.Text.Encoding.UTF8.GetBytes(json);
				// With null headers the Content-Type is not recorded, and Headers stays null,
				// which the executor accepts.
				headers?.Add("Content-Type", "application/json");
			}

			Headers = headers;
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
