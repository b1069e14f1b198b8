namespace Privaren.Networking
{
	using Newtonsoft.Json;

	public class GenericParameterBuilder : ParameterBuilderBase<GenericParameterBuilder>
	{
		internal byte[] Data;

		/// <summary>
		/// Add a JSON payload to the HTTP request. Sets the appropriate <code>Content-Type</code> header.
		/// </summary>
		/// <remarks>
		/// This only applies with <see cref="HTTPMethod.Post"/> and <see cref="HTTPMethod.Put"/>.
		/// </remarks>
		/// <param name="payload">The object to be serialized as JSON</param>
		/// <returns>An updated <see cref="GenericParameterBuilder"/></returns>
		public GenericParameterBuilder WithJsonPayload(object payload)
		{
			// Json.NET serializes the payload now, so later changes to the payload object are not
			// reflected in Data.
			string json = JsonConvert.SerializeObject(payload);
			Data = System.Text.Encoding.UTF8.GetBytes(json);
			// Dictionary.Add throws if a Content-Type header was already added to this builder, so
			// call this at most once.
			Headers.Add("Content-Type", "application/json");
			return this;
		}

		/// <summary>
		/// Generate an <see cref="BasicRequest"/> from this <see cref="GenericParameterBuilder"/>
		/// </summary>
		/// <param name="url">The URL of the request of the request</param>
		/// <returns>A <see cref="BasicRequest"/></returns>
		public BasicRequest ToRequest(string url)
		{
			// The URL is passed straight to Uri, so URL parameters and segments collected on this
			// builder are not applied here.
			return new BasicRequest(url, this);
		}
	}
}
