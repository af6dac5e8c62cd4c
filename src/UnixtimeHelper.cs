/*
 * Current Unix time from the UTC clock, as whole seconds in an int or milliseconds in a long.
 */
using System;

namespace PG04Console {
    class UnixtimeHelper {
        public static int unixtime() {
            return (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        }
        public static long unixtimeMilliseconds() {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
