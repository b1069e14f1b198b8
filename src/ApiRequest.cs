/*
 * Builds one HTTP call on the BestHTTP client and sends it once. Callers fill URL segments,
 * parameters, headers and files through the Add methods, then call an Execute overload.
 * ExecuteRequest turns the collected state into a single HTTPRequest, and once Request is set
 * every Add call and any second Execute throw. GET requests carry parameters in the query string;
 * other methods send either multipart files or a JSON body built from the parameters. On
 * completion this object is passed to a new ApiResponse.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;

public class ApiRequest
{
	/// <summary>
	/// Set at construction; ExecuteRequest uses it to choose between query string, multipart files
	/// and a JSON body.
	/// </summary>
	private HTTPMethods method;

	private bool keepAlive;

	/// <summary>
	/// Each value replaces a "{key}" placeholder in Resource when the request is sent; values are
	/// turned into strings when they are added.
	/// </summary>
	private Dictionary<string, string> urlSegments = new Dictionary<string, string>();

	/// <summary>
	/// Kept as objects: GET turns each value into a string with ToString, while other methods
	/// serialize the whole dictionary to JSON, so numbers and booleans keep their JSON types there.
	/// </summary>
	private Dictionary<string, object> parameters = new Dictionary<string, object>();

	private Dictionary<string, string> headers = new Dictionary<string, string>();

	/// <summary>Files to send as a multipart form, by field name: (content, file name).</summary>
	private Dictionary<string, KeyValuePair<byte[], string>> multiparts = new Dictionary<string, KeyValuePair<byte[], string>>();

	/// <summary>
	/// Relative path appended to BaseUrl; ExecuteRequest rewrites it in place with the segments and
	/// the query string.
	/// </summary>
	protected string Resource
	{
		get;
		set;
	}

	/// <summary>
	/// Null until ExecuteRequest runs; a non-null value marks the request as sent and makes every
	/// Add method throw.
	/// </summary>
	public HTTPRequest Request
	{
		get;
		set;
	}

	public TimeSpan ConnectTimeout
	{
		get;
		set;
	}

	public TimeSpan Timeout
	{
		get;
		set;
	}

	public string BaseUrl
	{
		get;
		set;
	}

	public BestHTTP.Authentication.Credentials Credentials
	{
		get;
		set;
	}

	public Action<float> ProgressCallback
	{
		get;
		set;
	}

	/// <summary>
	/// Both timeouts default to one hour; a null baseUrl falls back to ApiAddresses.ApiAddress.
	/// </summary>
	public ApiRequest(string resource, HTTPMethods method = HTTPMethods.Post, string baseUrl = null, bool keepAlive = true)
	{
		ConnectTimeout = TimeSpan.FromHours(1.0);
		Timeout = TimeSpan.FromHours(1.0);
		Resource = resource;
		this.method = method;
		if (baseUrl == null)
		{
			BaseUrl = ApiAddresses.ApiAddress;
		}
		else
		{
			BaseUrl = baseUrl;
		}
		this.keepAlive = keepAlive;
	}

	/// <summary>
	/// Throws once the request is sent; Dictionary.Add throws on a duplicate key, and a null value
	/// throws at ToString.
	/// </summary>
	public void AddUrlSegment(string key, object value)
	{
		if (Request != null)
		{
			throw new Exception("Request already executed");
		}
		urlSegments.Add(key, value.ToString());
	}

	public void AddParameter(string key, object value)
	{
		if (Request != null)
		{
			throw new Exception("Request already executed");
		}
		parameters.Add(key, value);
	}

	public void AddHeader(string key, object value)
	{
		if (Request != null)
		{
			throw new Exception("Request already executed");
		}
		headers.Add(key, value.ToString());
	}

	/// <summary>
	/// Adds a file to send as a multipart form field (a picture upload); a request with files sends
	/// them instead of the JSON body.
	/// </summary>
	public void AddMultipartData(string name, byte[] data, string fileName)
	{
		if (Request != null)
		{
			throw new Exception("Request already executed");
		}
		multiparts.Add(name, new KeyValuePair<byte[], string>(data, fileName));
	}

	/// <summary>
	/// The request and response arguments from BestHTTP are ignored; the response is built from
	/// this object, and a null callback just drops it.
	/// </summary>
	public virtual void Execute(Action<ApiResponse> callback = null)
	{
		ExecuteRequest(delegate(HTTPRequest request, HTTPResponse response)
		{
			ApiResponse apiResponse = new ApiResponse(this);
			if (callback != null)
			{
				callback(apiResponse);
			}
		});
	}

	public virtual void Execute<T>(Action<ApiResponse<T>> callback)
	{
		ExecuteRequest(delegate(HTTPRequest request, HTTPResponse response)
		{
			ApiResponse<T> apiResponse = new ApiResponse<T>(this);
			if (callback != null)
			{
				callback(apiResponse);
			}
		});
	}

	/// <summary>
	/// Segments are substituted and the query string appended before the Uri is built, because
	/// later changes to Resource no longer reach the request.
	/// </summary>
	private void ExecuteRequest(OnRequestFinishedDelegate callback)
	{
		if (Request != null)
		{
			throw new Exception("Request already executed");
		}
		foreach (KeyValuePair<string, string> urlSegment in urlSegments)
		{
			Resource = Resource.Replace("{" + urlSegment.Key + "}", urlSegment.Value);
		}
		// Example: Resource "/songs/{id}" with segment id=5 and parameters q="a b", n=2 becomes
		// "/songs/5?q=a%20b&n=2"; the first pair follows "?" directly and later ones get "&", in
		// the dictionary's enumeration order.
		if (method == HTTPMethods.Get && parameters.Count > 0)
		{
			Resource += "?";
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				if (!Resource.EndsWith("?"))
				{
					Resource += "&";
				}
				Resource = Resource + Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value.ToString());
			}
		}
		Request = new ApiHttpRequest(new Uri(BaseUrl + Resource), method, keepAlive, callback);
		Request.ConnectTimeout = ConnectTimeout;
		Request.Timeout = Timeout;
		Request.Credentials = Credentials;
		// The progress handler is hooked only if a callback was set before Execute; setting
		// ProgressCallback later has no effect.
		if (ProgressCallback != null)
		{
			Request.OnProgress += OnDownloadProgress;
		}
		foreach (KeyValuePair<string, string> header in headers)
		{
			Request.AddHeader(header.Key, header.Value);
		}
		// Files take precedence: when any are present, the parameters are not sent for non-GET
		// methods. A GET never gets a body.
		if (method != HTTPMethods.Get && multiparts.Count > 0)
		{
			foreach (KeyValuePair<string, KeyValuePair<byte[], string>> part in multiparts)
			{
				Request.AddBinaryData(part.Key, part.Value.Key, part.Value.Value);
			}
		}
		else if (method != HTTPMethods.Get)
		{
			Request.SetHeader("Content-Type", "application/json");
			string value = JsonConvert.SerializeObject(parameters);
			Request.RawData = Encoding.UTF8.GetBytes(value);
		}
		Request.Send();
	}

	/// <summary>
	/// Reports a fraction, for example 512 of 2048 bytes gives 0.25; a length of zero reports 0
	/// instead of dividing by zero.
	/// </summary>
	private void OnDownloadProgress(HTTPRequest request, int downloaded, int length)
	{
		if (length == 0)
		{
			ProgressCallback(0f);
		}
		else
		{
			ProgressCallback((float)downloaded / (float)length);
		}
	}

	/// <summary>
	/// Does nothing before Execute, since Request is still null.
	/// </summary>
	public void Abort()
	{
		if (Request != null)
		{
			Request.Abort();
		}
	}

	/// <summary>
	/// Sends again the requests held back while signing out. Execute sends each request at once and
	/// holds none back, so there is nothing to send.
	/// </summary>
	public static void ResendBufferedRequests()
	{
	}

	/// <summary>
	/// Clears the cookie jar that all BestHTTP requests share, not only this request's cookies.
	/// </summary>
	public static void ClearCookies()
	{
		BestHTTP.Cookies.CookieJar.Clear();
	}
}
