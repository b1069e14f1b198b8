namespace Privaren.Networking
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Builds a <see cref="Uri"/> from a base URL, a resource with <code>{segment}</code> placeholders and URL parameters
	/// </summary>
	public class UrlBuilder
	{
		public readonly string BaseUrl;
		public readonly string Resource;
		public readonly IDictionary<string, object> Parameters;
		public readonly IDictionary<string, object> Segments;

		/// <summary>
		/// Create a new <see cref="UrlBuilder"/>
		/// </summary>
		/// <param name="baseUrl">The base URL</param>
		/// <param name="resource">The resource appended to the base URL</param>
		/// <param name="parameters">URL parameters (if any)</param>
		/// <param name="segments">URL segments (if any) replacing <code>{key}</code> in the resource</param>
		public UrlBuilder(string baseUrl, string resource = null, IDictionary<string, object> parameters = null, IDictionary<string, object> segments = null)
		{
			BaseUrl = baseUrl;
			Resource = resource;
			// Null dictionaries become empty ones so Build can aggregate over them without null
			// checks.
			Parameters = parameters ?? new Dictionary<string, object>();
			Segments = segments ?? new Dictionary<string, object>();
		}

		/// <summary>
		/// Create a new <see cref="UrlBuilder"/> whose resource is built from a format string
		/// </summary>
		public static UrlBuilder FromFormatWithBaseUrl(string baseUrl, string format, params object[] args)
		{
			return new UrlBuilder(baseUrl, string.Format(format, args));
		}

		public UrlBuilder AddParameter(string key, object value)
		{
			Parameters.Add(key, value);
			return this;
		}

		public UrlBuilder AddSegment(string key, object value)
		{
			Segments.Add(key, value);
			return this;
		}

		public Uri ToUriWithExtraParameters(IEnumerable<KeyValuePair<string, object>> extraParameters)
		{
			// Build receives the merged pairs, so the extra parameters are appended for this call
			// only and are never stored in Parameters.
			return Build(Parameters.MergeWith(extraParameters));
		}

		public Uri ToUri()
		{
			return Build(Parameters);
		}

		public static implicit operator Uri(UrlBuilder builder)
		{
			return builder.ToUri();
		}

		private Uri Build(IEnumerable<KeyValuePair<string, object>> parameters)
		{
			// Every "{key}" is replaced with the segment's ToString(). Placeholders without a
			// matching segment stay in the path, and a null value throws.
			var resource = Segments.Aggregate(Resource, ReplaceSegment);
			// The first pair adds '?' and later pairs add '&'. For example {a=1, b=x y} gives
			// "?a=1&b=x%20y". No pairs gives an empty query.
			var query = parameters.Aggregate(string.Empty, AppendParameter);
			// BaseUrl and resource are concatenated with no separator, so one of them must supply
			// the slash. new Uri throws if the result is not absolute.
			return new Uri(BaseUrl + resource + query);
		}

		private static string ReplaceSegment(string resource, KeyValuePair<string, object> segment)
		{
			return resource.Replace("{" + segment.Key + "}", segment.Value.ToString());
		}

		private static string AppendParameter(string query, KeyValuePair<string, object> parameter)
		{
			return query + string.Format("{0}{1}={2}",
				query.Length == 0 ? '?' : '&',
				Uri.EscapeDataString(parameter.Key),
				Uri.EscapeDataString(parameter.Value.ToString()));
		}
	}
}
