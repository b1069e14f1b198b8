/*
 * Collects latency samples for responses to requests whose URL contains the configured server
 * address and posts them in batches as JSON. CalculateNetworkStats pushes each sample into a
 * shared subject; Initialize sets the address and subscribes a five-minute buffer on the thread
 * pool that calls SendRequestStats. Until Initialize runs, samples are dropped.
 */
namespace Privaren.Networking
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using BestHTTP;
    using Newtonsoft.Json;
    using UniRx;
    using UnityEngine;

    public static class RequestStats
    {
        static readonly Subject<LatencyData> dataStream = new Subject<LatencyData>();
        static string API_URL;

        static readonly int SendEveryXMinutes = 5;

        public static void Initialize(string gameserverAddress)
        {
            API_URL = gameserverAddress;
            var observer = Observer.Create<IList<LatencyData>>(SendRequestStats);

            dataStream
            .ObserveOn(Scheduler.ThreadPool)
            .Buffer(System.TimeSpan.FromMinutes(SendEveryXMinutes))
            .Subscribe(observer);
        }
        public static void CalculateNetworkStats(HTTPRequest HTTPrequest, TimeSpan requestTime)
        {
            //Time that client received response to request
            var endTime = DateTime.UtcNow.ToTimeSpanSinceEpoch();
            var url = HTTPrequest.Uri.AbsoluteUri;

            // This is a substring match: any URL containing the address counts.
            if (string.IsNullOrEmpty(API_URL) || !url.Contains(API_URL)) return;
            if (HTTPrequest.Response == null) return;

            var serverProcessingTime = HTTPrequest.Response.GetFirstHeaderValue("Server-Processing-Time");
            // Missing or unparsable size headers leave the sizes at 0.
            int.TryParse(HTTPrequest.Response.GetFirstHeaderValue("Response-Body-Size"), out int responseBodySize);
            int.TryParse(HTTPrequest.Response.GetFirstHeaderValue("Request-Body-Size"), out int requestBodySize);

            var serverProcessingInterval = Convert.ToDouble(serverProcessingTime ?? "0").MillisecondsToTimeSpan();
            var method = HTTPrequest.MethodType.ToString().ToUpper();

            var responseCode = HTTPrequest.Response.StatusCode;

            var realRoundTrip = endTime - requestTime;    //NOTE: this is a TimeSpan
            // E.g. a 250 ms round trip with an 80 ms processing interval gives an estimated 170 ms
            // network RTT; a missing header means a zero interval.
            var estimatedRTT = realRoundTrip - serverProcessingInterval;

            LatencyData data = new LatencyData(url, responseCode, method, estimatedRTT, realRoundTrip, requestTime, endTime, responseBodySize, requestBodySize);
            dataStream.OnNext(data);
        }

        static void SendRequestStats(IList<LatencyData> dataPoints)
        {
            // Buffer emits a list every window, even when no samples arrived.
            if (dataPoints.Count <= 0 || string.IsNullOrEmpty(API_URL)) return;

            // The post is sent without a callback, so it is not itself measured.
            var request = new HTTPRequest(new UrlBuilder(API_URL + "/network_latency_info"), HTTPMethods.Post);
            var json = JsonConvert.SerializeObject(dataPoints);
            request.RawData = System.Text.Encoding.UTF8.GetBytes(json);
            request.SetHeader("Content-Type", "application/json");
            request.Send();
        }
    }
}
