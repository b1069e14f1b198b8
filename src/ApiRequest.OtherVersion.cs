/*
 * Builds one HTTP call from a resource path, URL placeholders, parameters, headers and binary
 * parts, then sends it once. Callers fill the collections with the Add methods and then call
 * Execute. ExecuteInternal substitutes placeholders and adds the instrument and syllabus values.
 * It encodes parameters as a GET query string or a JSON body, unless binary parts exist, and then
 * sends. Once Request is set, every Add method and a second Execute throw. On completion the
 * callback records network stats and wraps this object in an ApiResponse or ApiResponse<T>.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using BestHTTP.Authentication;
using BestHTTP.Cookies;
using Newtonsoft.Json;
using Privaren.Networking;

public class ApiRequest
{
  private class MultiPart
  {
    public byte[] Content { get; private set; }
    public string FileName { get; private set; }

    public MultiPart(byte[] content, string fileName)
    {
      Content = content;
      FileName = fileName;
    }
  }

  /// <summary>
  /// Values replace "{key}" placeholders in Resource. They are stored via ToString, so a null value
  /// throws here, and Dictionary.Add throws on a repeated key.
  /// </summary>
  private Dictionary<string, string> urlParameters = new Dictionary<string, string>();

  /// <summary>
  /// These become the query string for GET and a JSON object body for other methods. They are not
  /// sent when a non-GET request has binary parts.
  /// </summary>
  private Dictionary<string, object> parameters = new Dictionary<string, object>();
  private Dictionary<string, string> headers = new Dictionary<string, string>();
  private Dictionary<string, MultiPart> multiparts = new Dictionary<string, MultiPart>();
  private static readonly YLog log = new YLog("ApiRequest", YLog.Level.Info);
  private HTTPMethods httpMethod; 
  private bool isKeepAliveRequest;

  public ApiRequest(string resource, HTTPMethods httpMethod = HTTPMethods.Post, string baseUrl = null,
                    bool isKeepAliveRequest = true)
  {
    // Both timeouts are copied to Request only when it is built, so callers may change them up to
    // Execute.
    ConnectTimeout = TimeSpan.FromHours(1);
    Timeout = TimeSpan.FromHours(1);
    Resource = resource;
    this.httpMethod = httpMethod;

    // The final address is BaseUrl + Resource with no separator inserted between them.
    if (baseUrl == null)
    {
      BaseUrl = ApiAddresses.ApiAddress;
    }
    else
    {
      BaseUrl = baseUrl;
    }

    this.isKeepAliveRequest = isKeepAliveRequest;
  }

  protected string Resource { get; set; }

  private TimeSpan RequestTime { get; set; }

  public HTTPRequest Request { get; set; }
  public TimeSpan ConnectTimeout { get; set; }
  public TimeSpan Timeout { get; set; }
  public String BaseUrl { get; set; }
  public Credentials Credentials { get; set; }

  public void AddUrlParameter(string key, object value)
  {
    if (Request != null)
    {
      throw new Exception("Request already executed");
    }

    urlParameters.Add(key, value.ToString());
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

  public void AddMultipartData(string name, byte[] data, string fileName)
  {
    if (Request != null)
    {
      throw new Exception("Request already executed");
    }

    multiparts.Add(name, new MultiPart(data, fileName));
  }

  public Action<float> ProgressCallback { get; set; }

  /// <summary>
  /// Returns whether this requested has finished (either successfully or not)
  /// </summary>
  public bool Finished
  {
    get { 
      // Relies on the HTTPRequestStates ordering, so Finished and every later state count as done.
      // It is false before Execute, when Request is null.
      return Request != null && Request.State >= HTTPRequestStates.Finished;
    }
  }

  public virtual void Execute(Action<ApiResponse> callback = null)
  {
    OnRequestFinishedDelegate onRequestFinishedCallback = (req, resp) => {
      RequestStats.CalculateNetworkStats(Request, RequestTime);

      var apiResponse = new ApiResponse(this);
      if (callback != null) {
        callback(apiResponse);
      }
    };

    ExecuteInternal(onRequestFinishedCallback);
  }


  public virtual void Execute<T>(Action<ApiResponse<T>> callback)
  {
    OnRequestFinishedDelegate onRequestFinishedCallback = (req, resp) =>  {
      RequestStats.CalculateNetworkStats(Request, RequestTime);

      var apiResponse = new ApiResponse<T>(this);
      if (callback != null) {
        callback(apiResponse);
      }
    };

    ExecuteInternal(onRequestFinishedCallback); 
  }

  /// <summary>
  /// Resource is rewritten in place, so any later run starts from the already substituted,
  /// query-extended path unless Resource is reset.
  /// </summary>
  private void ExecuteInternal(OnRequestFinishedDelegate callback) 
  {
    if (Request != null)
    {
      throw new Exception("Request already executed");
    }

    // Values are added only when absent, so caller-supplied values win and a repeated run does not
    // hit the duplicate-key exception. The syllabus_version value is skipped when the version is
    // "main".
    Instrument instrument = ProfileManager.CurrentInstrument;
    if (instrument != Instrument.None)
    {
      if (!parameters.ContainsKey("instrument")) {
        parameters.Add("instrument", instrument.ApiString());
      }
      if (!parameters.ContainsKey("syllabus")) {
        parameters.Add("syllabus", instrument.ApiString());
      }
      if (!parameters.ContainsKey("syllabus_version") &&
          SyllabusManager.Instance != null &&
          SyllabusManager.Instance.SyllabusVersion != "main")
      {
        parameters.Add("syllabus_version", SyllabusManager.Instance.SyllabusVersion);
      }
    }

    foreach (var parameter in this.urlParameters)
    {
      Resource = Resource.Replace("{" + parameter.Key + "}", parameter.Value);
    }

    // Example: parameters {a: 1, b: "x y"} turn "/items" into "/items?a=1&b=x%20y". The first pair
    // follows "?" directly because Resource then ends with it.
    if (httpMethod == HTTPMethods.Get && this.parameters.Count > 0)
    {
      Resource += "?";
      foreach (var parameter in this.parameters)
      {
        if (!Resource.EndsWith("?"))
        {
          Resource += "&";
        }
        Resource += Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value.ToString());
      }
    }

    // From this assignment on, the Add methods and ExecuteInternal throw.
    Request = new RkHTTPRequest(new Uri(BaseUrl + Resource), httpMethod, isKeepAliveRequest, callback);
    Request.ConnectTimeout = ConnectTimeout;
    Request.Timeout = Timeout;
    Request.Credentials = Credentials;
    if (ProgressCallback != null)
    {
      Request.OnProgress += OnProgressCallback;
    }

    foreach (var header in this.headers)
    {
      Request.AddHeader(header.Key, header.Value);
    }

    // When parts exist, parameters are not sent at all. GET requests get no body.
    if (httpMethod != HTTPMethods.Get && this.multiparts.Count > 0)
    {
      foreach (var part in this.multiparts)
      {
        Request.AddBinaryData(part.Key, part.Value.Content, part.Value.FileName);
      }
    }
    else if(httpMethod != HTTPMethods.Get)
    {
      Request.SetHeader("Content-Type", "application/json");
      var json = JsonConvert.SerializeObject(this.parameters);
      Request.RawData = Encoding.UTF8.GetBytes(json);
    }

    // The start time is taken just before Send and is later passed with Request to
    // RequestStats.CalculateNetworkStats.
    RequestTime = DateTime.UtcNow.ToTimeSpanSinceEpoch();

    Request.Send();
  }

  /// <summary>
  /// Example: 512 of 2048 bytes reports 0.25. A total of 0 reports 0 instead of dividing by zero.
  /// </summary>
  void OnProgressCallback(HTTPRequest request, int currentSize, int totalSize)
  {
    if (totalSize == 0)
    {
      ProgressCallback(0.0f);
    }
    else
    {
      ProgressCallback((float)currentSize / totalSize);
    }
  }

  public void Abort() {
    if (Request != null) {
      Request.Abort();
    }
  }

  /// <summary>
  /// CookieJar is static, so this clears cookies for every request.
  /// </summary>
  public static void ClearCache()
  {
    CookieJar.Clear();
  }
}
