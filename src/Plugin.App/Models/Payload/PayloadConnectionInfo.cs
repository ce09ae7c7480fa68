using System;
using Newtonsoft.Json;

namespace Plugin.App.Models.Payload;

/// <summary>
/// Информация о подключении
/// </summary>
public class PayloadConnectionInfo
{
    /// <summary>
    /// Идентификатор терминала
    /// </summary>
    /// <example>550e8400-e29b-41d4-a716-446655440000</example>
    [JsonProperty("terminal_id")] 
    public Guid TerminalId { get; set; }

    /// <summary>
    /// Имя компонента
    /// </summary>
    [JsonProperty("component_name")] public string ComponentName { get; set; }
}
