/*
 * Converts between DateTime and milliseconds since the Unix epoch, counting in UTC one way and
 * returning local time the other way.
 */
using System;
using System.Web;

public static class ExtensionMethods
{
    public static double UnixTicks(this DateTime dt)
    {
        DateTime d1 = new DateTime(1970, 1, 1);
        DateTime d2 = dt.ToUniversalTime();
        // The epoch is subtracted as raw ticks from the UTC value.
        TimeSpan ts = new TimeSpan(d2.Ticks - d1.Ticks);
        return ts.TotalMilliseconds;
    }

    public static DateTime UnixTimeStampToDateTime(this Int64 unixTimeStamp)
    {
        // Unix timestamp is milliseconds past epoch
        System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        dtDateTime = dtDateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();
        return dtDateTime;
    }
}
