using System;

namespace Plugin.Sdk.Extensions;

public static class TimeExtensions
{
    /// <summary>
    /// Интервал в указанное число минут.
    /// </summary>
    public static TimeSpan Minutes(this int value) => TimeSpan.FromMinutes(value);
}
