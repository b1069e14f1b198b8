using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BestHTTP;

/// <summary>
/// A call to the game's server described in steps: a resource path whose {name} segments are
/// filled by AddUrlParam, the HTTP method, query values, and whether it needs the signed-in
/// session. It is sent through ApiRequest, which carries the session's cookies on every request,
/// so IncludesToken records the caller's need without changing what is sent.
/// </summary>
public class RestRequest
{
    private readonly string resource;
    private readonly Dictionary<string, string> urlParams = new Dictionary<string, string>();
    private readonly List<KeyValuePair<string, string>> query = new List<KeyValuePair<string, string>>();
    private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
    private readonly string baseUrl;
    private readonly bool keepAlive;

    public RestRequest(string resource)
        : this(resource, HTTPMethods.Get)
    {
    }

    public RestRequest(string resource, HTTPMethods method)
        : this(resource, method, null, true)
    {
    }

    /// <summary>
    /// baseUrl null sends to the game's server; keepAlive as ApiRequest takes it.
    /// </summary>
    public RestRequest(string resource, HTTPMethods method, string baseUrl, bool keepAlive)
    {
        this.resource = resource;
        Method = method;
        this.baseUrl = baseUrl;
        this.keepAlive = keepAlive;
    }

    public HTTPMethods Method { get; set; }

    public bool IncludesToken { get; set; }

    /// <summary>
    /// Adds "key=value" to the query string, whatever the method; booleans go as "true"/"false".
    /// </summary>
    public void AddQuery(string key, object value)
    {
        query.Add(new KeyValuePair<string, string>(key, Format(value)));
    }

    /// <summary>
    /// Fills the {key} segment of the resource path.
    /// </summary>
    public void AddUrlParam(string key, object value)
    {
        urlParams[key] = Format(value);
    }

    /// <summary>
    /// Same as AddUrlParam.
    /// </summary>
    public void AddUrlSegment(string key, object value)
    {
        AddUrlParam(key, value);
    }

    /// <summary>
    /// A request parameter as ApiRequest sends it: in the query of a GET, in the JSON body
    /// otherwise.
    /// </summary>
    public void AddParameter(string key, object value)
    {
        parameters[key] = value;
    }

    /// <summary>
    /// Sends the request; the callback gets the response text (null when the request failed).
    /// </summary>
    public void Execute(Action<Result<string>> callback = null)
    {
        BuildRequest().Execute(response =>
        {
            if (callback != null)
            {
                callback(new Result<string>(response, response.IsSuccess ? response.StringResponse : null));
            }
        });
    }

    /// <summary>
    /// Sends the request; the callback gets the response read as T (default when it failed).
    /// </summary>
    public void Execute<T>(Action<Result<T>> callback)
    {
        BuildRequest().Execute<T>(response =>
        {
            if (callback != null)
            {
                callback(new Result<T>(response, response.Data));
            }
        });
    }

    private ApiRequest BuildRequest()
    {
        string path = resource;
        foreach (var param in urlParams)
        {
            path = path.Replace("{" + param.Key + "}", Uri.EscapeDataString(param.Value));
        }
        if (query.Count > 0)
        {
            path += (path.Contains("?") ? "&" : "?")
                + string.Join("&", query.Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(q.Value)).ToArray());
        }
        var request = new ApiRequest(path, Method, baseUrl, keepAlive);
        foreach (var parameter in parameters)
        {
            request.AddParameter(parameter.Key, parameter.Value);
        }
        return request;
    }

    private static string Format(object value)
    {
        if (value is bool)
        {
            return (bool)value ? "true" : "false";
        }
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
