using System;
using BestHTTP;

/// <summary>
/// The HTTP request an ApiRequest sends to the game's API: a BestHTTP request with the method,
/// keep-alive choice and finished callback ApiRequest gives it.
/// </summary>
public class ApiHttpRequest : HTTPRequest
{
	public ApiHttpRequest(Uri uri, HTTPMethods method, bool isKeepAlive, OnRequestFinishedDelegate callback)
		: base(uri, method, isKeepAlive, callback)
	{
	}
}
