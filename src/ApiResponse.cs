/*
 * Wraps a completed BestHTTP request as a result object. The constructor reads the status, the
 * success flag and a message. For a 403 from a URI under ApiAddresses.ApiAddress, it also turns
 * off development mode and logs the profile out. The generic subclass then parses the body through
 * Json.NET into Data, but only on success, using a shared error handler that logs each bad member
 * and lets parsing continue. An exception that still escapes turns the response into a 415
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using BestHTTP;
using UnityEngine;
using Newtonsoft.Json;

public class ApiResponse
{
	public ApiResponse (ApiRequest apiRequest)
	{
		if (apiRequest == null)
		{
			throw new ArgumentNullException ("apiRequest");
		}

		if (apiRequest.Request == null)
		{
			throw new ArgumentException ("No HTTPRequest in ApiRequest", "apiRequest");
		}

		ApiRequest = apiRequest;

		// When Response is null, Status is 0 and IsSuccess is false, so a timed-out request with
		// no response prints as "Connection timed out! (0)".
		Status   = Response != null ? Response.StatusCode : 0;
		IsSuccess = Response != null && Response.IsSuccess;
		Message  = GetMessageString ();

		string uri = ApiRequest.Request.CurrentUri.ToString ();

		// This is a prefix match on the current URI, so a 403 from any other host leaves the
		// session alone. The log runs before Logout so it can still report whether the profile was
		// a dummy.
		if (uri.StartsWith (ApiAddresses.ApiAddress) && Status == 403)
		{
			if (SingletonBehaviour<ProfileManager>.Instance.HasProfile ())
			{
				Debug.LogErrorFormat ("Received 403 status for logged user at uri: {0}. Dummy: {1}", ApiRequest.Request.CurrentUri, SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile);
			}

			PrivarenSettings.DevelopmentMode = false;

			SingletonBehaviour<ProfileManager>.Instance.Logout (true);
		}
	}

	/// <summary>
	/// Read live from the request rather than stored. StringResponse and RawResponse go through it
	/// and expect a response to exist.
	/// </summary>
	protected HTTPResponse Response { get { return ApiRequest.Request.Response; } }

	public ApiRequest ApiRequest { get; private set; }
	public int Status { get; protected set; }
	public bool IsSuccess { get; protected set; }
	public bool IsAborted { get { return ApiRequest.Request.State == HTTPRequestStates.Aborted; } }
	public string Message { get; protected set; }

	public string StringResponse { get { return Response.DataAsText; } }
	public byte[] RawResponse { get { return Response.Data; } }

	/// <summary>
	/// Aborted requests are not logged; any other request logs the given text followed by
	/// ToString's "message (status)".
	/// </summary>
	public void LogIfNoOcurred (string logText)
	{
		if (!IsAborted)
		{
			Debug.LogErrorFormat ("{0}: {1}", logText, this);
		}
	}

	/// <summary>
	/// Travels inside the serializer's StreamingContext so the static error handler can tell which
	/// response and target type failed.
	/// </summary>
	protected class SerializationContext
	{
		public ApiResponse Response { get; set; }
		public Type Type { get; set; }
	}

	static readonly YLog log = new YLog ("ApiResponse", YLog.Level.Info);
	/// <summary>
	/// Shared by every ApiResponse&lt;T&gt;; its Error hook expects the serializer Context to hold
	/// a SerializationContext.
	/// </summary>
	protected static readonly JsonSerializerSettings CommonSerializationSettings = new JsonSerializerSettings {Error = CommonDeserializationError};

	private string GetMessageString ()
	{
		switch (ApiRequest.Request.State)
		{
			case HTTPRequestStates.Finished:
				string message;
				try
				{
					// Any failure here, such as a non-JSON body or an empty body giving a null
					// object, lands in the catch and falls back to the HTTP status message.
					var errorMessage = JsonConvert.DeserializeObject<ErrorMessage>(StringResponse);
					message = errorMessage.Message;
				}
				catch
				{
					message = Response.Message;
				}

				return message;
			case HTTPRequestStates.Error:
				// The exception's stack trace is appended so the message alone is enough to trace
				// the error.
				return "Request Finished with error: " + (ApiRequest.Request.Exception != null ? ApiRequest.Request.Exception.Message + "\n" + ApiRequest.Request.Exception.StackTrace : "No Exception");
			case HTTPRequestStates.Aborted:
				return "Request aborted";
			case HTTPRequestStates.ConnectionTimedOut:
				return "Connection timed out!";
			case HTTPRequestStates.TimedOut:
				return "Processing the request timed out!";
			default:
				return null;
		}
	}

	public List<object> DataAsJArray ()
	{
		// MiniJSON parses loosely; this returns null when the top-level value is not an array.
		return MiniJSON.Json.Deserialize (StringResponse) as List<object>;
	}

	public Dictionary<string, object> DataAsDictionary ()
	{
		return MiniJSON.Json.Deserialize (StringResponse) as Dictionary<string, object>;
	}

	public override string ToString ()
	{
		return string.Format ("{0} ({1})", Message, Status);
	}

	/// <summary>Logs a warning: what failed, then this response's message and status.</summary>
	public void LogWarning (string message)
	{
		Debug.LogWarning (message + ": " + this);
	}

	/// <summary>
	/// Marks every error as handled, so Json.NET skips the bad member and keeps going; one bad
	/// field yields partial Data instead of a failed response.
	/// </summary>
	static void CommonDeserializationError (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
	{
		// This cast only works because DeserializeData sets this Context before calling
		// Deserialize.
		SerializationContext context = (sender as JsonSerializer).Context.Context as SerializationContext;

		var request           = context.Response.ApiRequest.Request;
		var response          = context.Response.Response;

		Debug.LogErrorFormat("Failed to deserialize JSON to type {0}, from resource {1}\nHTTP status: {2}, fromCache: {3}"
			+ "\nError: {4}\nIn path: {5}.{6}",
			context.Type.Name,
			request.Uri,
			response.StatusCode,
			response.IsFromCache,
			args.ErrorContext.Error.Message,
			args.ErrorContext.OriginalObject,
			args.ErrorContext.Member
		);

		Debug.LogError ("Full exception info: " + args.ErrorContext.Error);

		args.ErrorContext.Handled = true;
	}
}

public class ApiResponse<T> : ApiResponse
{
	public ApiResponse (ApiRequest apiRequest)
		: base (apiRequest)
	{
		// Failed requests leave Data at default(T).
		if (IsSuccess)
		{
			DeserializeData ();
		}
	}

	public T Data { get; private set; }

	private void DeserializeData ()
	{
		try {
			using (var ms = new MemoryStream (Response.Data))
			using (var sr = new StreamReader (ms, Encoding.UTF8))
			using (var reader = new JsonTextReader (sr))
			{
				var settings = CommonSerializationSettings;

				var serializer = JsonSerializer.Create (settings);
				serializer.Context = new System.Runtime.Serialization.StreamingContext (System.Runtime.Serialization.StreamingContextStates.Other, new SerializationContext {Type = typeof(T), Response = this});
				Data = serializer.Deserialize<T> (reader);
			}
		} catch (Exception e) {
			Data = default(T);

			// An exception that escapes the handler turns an otherwise successful response into a
			// 415 failure carrying the exception's message.
			Status = 415;
			IsSuccess = false;
			Message = e.Message;
		}
	}
}

/// <summary>
/// Shape of the JSON error body read by GetMessageString; only Message is mapped.
/// </summary>
public class ErrorMessage
{
	public string Message { get; set; }
}
