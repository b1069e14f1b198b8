namespace Privaren.Networking
{
    using System;

    /// <summary>
    /// Settings related to API HTTP requests
    /// </summary>
    public class YSAPISettings
	{
		/// <summary>
		/// Provides a way to get the API address. A <code>string</code> provider is perfect for taking
		/// into account multiple transition periods that might occur between calling this method and
		/// forming an HTTP request.
		/// </summary>
		public static Func<string> ApiAdressGenerator { get; set; }

		/// <summary>
		/// Used for generating API HTTP requests, e.g. <see cref="YSAPIRequest"/>
		/// </summary>
		public static string ApiAddress => ApiAdressGenerator();
	}
}
