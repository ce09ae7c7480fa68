using Serilog;

namespace Plugin.Sdk.Extensions;

public static class LoggerExtensions
{
    /// <summary>
    /// Журнал, события которого помечены как не отправляемые в Sentry.
    /// </summary>
    public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("WithoutSentry", true);
}
