using System;
using Newtonsoft.Json;

namespace Plugin.App.Models.Tasks;

/// <summary>
/// Carries the same terminal id, component key and device name fields as AppConnection, with
/// snake_case JSON keys.
/// </summary>
public class AppSubscribePayload
{
    /// <summary>
    /// Получить или задать внешний идентификатор AccessToken при подписке.
    /// </summary>
    [JsonProperty("terminal_id")]
    public Guid TerminalId { get; set; }

    /// <summary>
    /// Получить или задать внешний идентификатор компонента.
    /// </summary>
    [JsonProperty("component_key")]
    public string ComponentKey { get; set; }

    /// <summary>
    /// Получить или задать имя устройства
    /// </summary>
    [JsonProperty("device_name")]
    public string DeviceName { get; set; }
}
