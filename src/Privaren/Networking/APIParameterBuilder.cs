namespace Privaren.Networking
{
	using System.Collections.Generic;

	/// <summary>
	/// A builder for API HTTP requests. Allows setting URL options, headers, authentication etc. among other things.
	/// </summary>
	public class APIParameterBuilder : ParameterBuilderBase<APIParameterBuilder>
	{
		/// <summary>
		/// Add a parameter to the URL. Syntax: <code>.../api/example?parameter=value</code>
		/// </summary>
		/// <param name="parameter">The parameter's name (key)</param>
		/// <param name="value">The value of the parameter</param>
		/// <returns>An updated <see cref="APIParameterBuilder"/></returns>
		public APIParameterBuilder WithAPIParameter(string parameter, object value)
		{

			// Names must be unique per builder, because Dictionary.Add throws on duplicates.
			Parameters.Add(parameter, value);
			return this;
		}

		/// <summary>
		/// Add a multiple parameters to the URL. Syntax: <code>.../api/example?first_parameter=value?second_parameter=value</code>
		/// </summary>
		/// <param name="parameters">The pairs of parameters' names and values</param>
		/// <returns>An updated <see cref="APIParameterBuilder"/></returns>
		public APIParameterBuilder WithAPIParameters(IDictionary<string, object> parameters)
		{
			// All pairs are added one by one. A duplicate key throws partway through, leaving the
			// earlier pairs already added.
			foreach (var keyValuePair in parameters)
			{
				// These go to Parameters, not UriParameters, so for GET they reach the query
				// through YSAPIRequest, and for other methods the body.
				Parameters.Add(keyValuePair.Key, keyValuePair.Value);
			}
			return this;
		}

		/// <summary>
		/// Generate a <see cref="YSAPIRequest"/> from this <see cref="APIParameterBuilder"/>
		/// </summary>
		/// <param name="uri">The URI of the request. If the <see cref="Method"/> is POST, it is advised that the URI includes the API endpoint</param>
		/// <returns>A <see cref="YSAPIRequest"/></returns>
		public YSAPIRequest ToRequest(string uri)
		{
			// Request building calls ExtraParameters and the API address provider right away, so
			// both must be set by then.
			return new YSAPIRequest(uri, this);
		}
	}
}
