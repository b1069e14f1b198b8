/*
 * Immutable timing record for one request. It holds a name, a service, a status, client-side
 * request and response durations, server elapsed times and portrait dimensions. All values are set
 * once in the constructor and are read back only through Newtonsoft.Json serialization.
 */
using System;
using System.Diagnostics;

namespace Privaren.Networking
{
    /// <summary>
    /// Fields mode makes Newtonsoft.Json serialize these private readonly fields directly, since
    /// the class exposes no properties.
    /// </summary>
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public class LatencyData
    {
        /// <summary>
        /// Hidden from debugger variable windows, like every field below.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly string service;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly int status;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly TimeSpan webApiElapsedTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly TimeSpan dBApiElapsedTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly int dotNetRequestDuration;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly int dotNetResponseDuration;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly int upPortraitWidth;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly int upPortraitHeight;

        public LatencyData(string name,
            int status,
            string service,
            TimeSpan dotNetRequestDuration,
            TimeSpan dotNetResponseDuration,
            TimeSpan webApiElapsedTime,
            TimeSpan dBApiElapsedTime,
            int upPortraitWidth,
            int upPortraitHeight)
        {
            this.name = name;
            this.status = status;
            this.service = service;
            this.upPortraitHeight = upPortraitHeight;
            this.upPortraitWidth = upPortraitWidth;
            // The two client durations are stored as whole milliseconds by truncation, so 250.7 ms
            // becomes 250, while the server times below keep full TimeSpan precision.
            this.dotNetRequestDuration = (int)dotNetRequestDuration.TotalMilliseconds;
            this.dotNetResponseDuration = (int)dotNetResponseDuration.TotalMilliseconds;
            this.webApiElapsedTime = webApiElapsedTime;
            this.dBApiElapsedTime = dBApiElapsedTime;
        }
    }
}
