/*
 * Exposes native analytics events as an observable: each subscription registers with the native
 * library, decodes every string it sends, switches to the main thread and parses it into a JSON
 * dictionary.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Collections.Generic;
using UniRx;

public static class NativeAnalytics
{
	[DllImport("PrivarenDSP")]
	private static extern UIntPtr NativeAnalyticsSubscribe(NativeObservable.Callbacks callbacks);

	public static IObservable<Dictionary<string, object>> Events
	{
		get
		{
			return NativeObservable.ForString(NativeAnalyticsSubscribe)
				.ObserveOnMainThread()
				.Select(JsonConvert.DeserializeObject<Dictionary<string, object>>);
		}
	}
}
