namespace Privaren.Networking
{
	using System.Collections.Generic;
	using BestHTTP;
	using BestHTTP.Authentication;

	/// <summary>
	/// A builder for HTTP requests. Allows setting URL options, headers, authentication etc. among other things.
	/// </summary>
	/// <remarks>
	/// This class is meant to be inherited from. Use inheritance instead of duplicating all the methods.
	/// </remarks>
	public class ParameterBuilderBase<T> where T : ParameterBuilderBase<T>
	{
		/// <summary>
		/// Requests default to GET unless UsingMethod is called.
		/// </summary>
		internal HTTPMethod Method = HTTPMethod.Get;
		internal readonly IDictionary<string, object> UriParameters = new Dictionary<string, object>();
		internal readonly IDictionary<string, object> UriSegments = new Dictionary<string, object>();
		internal readonly IDictionary<string, object> Parameters = new Dictionary<string, object>();
		internal readonly IDictionary<string, string> Headers = new Dictionary<string, string>();
		/// <summary>
		/// Getter-only with no initializer in the shown code, so this stays null and requests built
		/// from the builder carry no credentials.
		/// </summary>
		internal Credentials Credentials { get; }

		/// <summary>
		/// Set the HTTP method (verb) of the request
		/// </summary>
		/// <param name="method">The <see cref="HTTPMethod"/> to use</param>
		/// <returns>An updated <see cref="ParameterBuilderBase"/></returns>
		public T UsingMethod(HTTPMethod method)
		{
			Method = method;
			// The cast is valid because T is constrained to the deriving type, which lets chained
			// calls keep returning the concrete builder.
			return (T) this;
		}

		/// <summary>
		/// Add a parameter to the URL. Syntax: <code>http://somewhere.com/endpoint?parameter=value</code>
		/// </summary>
		/// <param name="parameter">The parameter's name (key)</param>
		/// <param name="value">The value of the parameter</param>
		/// <returns>An updated <see cref="ParameterBuilderBase"/></returns>
		/// <seealso cref="WithUrlSegment"/>
		public T WithUrlParameter(string parameter, object value)
		{
			// Dictionary.Add throws ArgumentException on a duplicate name, so each URL parameter
			// can be set only once per builder.
			UriParameters.Add(parameter, value);
			return (T) this;
		}

		/// <summary>
		/// Add a URL segment to the request. Syntax: <code>http://somewhere.com/segment/endpoint</code>
		/// </summary>
		/// <param name="segment">The segment's name (key)</param>
		/// <param name="value">The value of the segment</param>
		/// <returns>An updated <see cref="ParameterBuilderBase"/></returns>
		/// <seealso cref="WithUrlParameter"/>
		public T WithUrlSegment(string segment, object value)
		{
			// Segment names are unique per builder, since a second Add with the same name throws.
			UriSegments.Add(segment, value);
			return (T) this;
		}
	}
}
