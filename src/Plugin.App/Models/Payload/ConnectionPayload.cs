using Newtonsoft.Json;

namespace Plugin.App.Models.Payload;

/// <summary>
/// Полезная нагрузка для передачи информации о подключении терминала к мобильному приложению
/// </summary>
public class ConnectionPayload
{
    /// <summary>
    /// Информация о подключении
    /// </summary>
    [JsonProperty("connection")] public PayloadConnectionInfo Connection { get; set; }

    /// <summary>
    /// Информация из IIKO
    /// </summary>
    [JsonProperty("terminal_info")] public PayloadIIkoInfo Iiko { get; set; }
}
