/*
 * Deserializes UTF-8 JSON response bytes into an ObjectResponse<T>, logging member-level errors
 * and wrapping any thrown failure as an HTTPException.
 */
namespace Privaren.Networking
{
    using System;
    using System.IO;
	using System.Text;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;
	using UnityEngine;

	internal static class JsonDeserialize
    {
		private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
		{
			Error = (sender, args) =>
			{
				Debug.LogError("Failed to deserialize JSON: " + args.ErrorContext.Error.Message + " in " +
					args.ErrorContext.OriginalObject + "." + args.ErrorContext.Member);
				Debug.LogError("Full exception info: " + args.ErrorContext.Error);
				// Marking the error handled makes Json.NET skip the bad member and carry on, so
				// the result may be partly filled instead of failing.
				args.ErrorContext.Handled = true;
			}
		};

		internal static ObjectResponse<T> DeserializeBytes<T>(byte[] data, Uri uri, int status)
		{
			try
			{
				using (var memoryStream = new MemoryStream(data))
				using (var streamReader = new StreamReader(memoryStream, Encoding.UTF8))
				using (JsonReader reader = new JsonTextReader(streamReader))
				{
					var jsonSerializer = JsonSerializer.Create(JsonSettings);
					return new ObjectResponse<T>(jsonSerializer.Deserialize<T>(reader), status);
				}
			}
			catch (Exception exception)
			{
				// Any thrown failure, e.g. null data, becomes status 415 with the original
				// exception kept as the inner exception.
				throw new HTTPException(uri, 415, exception.Message, exception);
			}
		}
    }
}
