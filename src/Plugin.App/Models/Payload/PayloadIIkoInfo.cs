using Newtonsoft.Json;

namespace Plugin.App.Models.Payload;

/// <summary>
/// Информация из IIKO
/// </summary>
public class PayloadIIkoInfo
{
    /// <summary>
    /// Информация о терминале
    /// </summary>
    [JsonProperty("terminal")] public PayloadTerminalInfo Terminal { get; set; }

    /// <summary>
    /// Информация о группе терминалов
    /// </summary>
    [JsonProperty("terminal_group")] public PayloadTerminalGroupInfo TerminalGroup { get; set; }

    /// <summary>
    /// Информация о ресторане
    /// </summary>
    [JsonProperty("restaurant")] public PayloadRestaurantInfo Restaurant { get; set; }
}
