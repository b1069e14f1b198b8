/*
 * Converts MusicXML start/stop markers into Connection flags and tests or edits those flags
 * bitwise. A list [Start, Stop] ORs to Start | Stop, and an empty list gives None.
 */
using System.Collections.Generic;
using System.Linq;
using MusicXMLUtils.Structure;

namespace MusicScore {
    public static class ConnectionExtensions {
        public static Connection ToConnection(this StartStop startStop) {
            switch (startStop) {
                case StartStop.Start:
                    return Connection.Start;
                case StartStop.Stop:
                    return Connection.Stop;
                default:
                    return Connection.None;
            }
        }
        
        public static Connection ToConnection (this IEnumerable<StartStop> startStops) {
            return startStops.Select(ToConnection).Aggregate(Connection.None, (con, current) => con | current);
        }

        public static bool Starts (this Connection ev) {
            return HasFlag(ev, Connection.Start);
        }

        public static bool Stops (this Connection ev) {
            return HasFlag(ev, Connection.Stop);
        }

        /// <summary>
        /// True when any bit of flag is set, unlike Enum.HasFlag, which needs all of them. Written
        /// as ev.HasFlag(...) on a Connection, the call would bind to the Enum instance method;
        /// Starts and Stops reach this one because they call it statically.
        /// </summary>
        public static bool HasFlag(this Connection ev, Connection flag) {
            return (ev & flag) != 0;
        }

        public static Connection PreserveOnly(this Connection ev, Connection flag) {
            return ev & flag;
        }

        public static Connection Remove(this Connection ev, Connection flag) {
            return ev & ~flag;
        }
    }
}
