using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace CymeMex.Device;

/// <summary>
/// Where the library and the app get their loggers. Logs go nowhere until the app sets
/// <see cref="Factory"/> to its log file's factory.
/// </summary>
public static class AppLog
{
    public static ILoggerFactory Factory { get; set; } = NullLoggerFactory.Instance;

    public static ILogger For<T>() => Factory.CreateLogger<T>();

    public static ILogger For(string category) => Factory.CreateLogger(category);
}
