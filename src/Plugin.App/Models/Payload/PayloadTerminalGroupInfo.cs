using System;
using Newtonsoft.Json;

namespace Plugin.App.Models.Payload;

/// <summary>
/// Информация о группе терминалов
/// </summary>
public class PayloadTerminalGroupInfo
{
    /// <summary>
    /// Уникальный идентификатор группы терминалов
    /// </summary>
    /// <example>550e8400-e29b-41d4-a716-446655440000</example>
    [JsonProperty("id")] public Guid Id { get; set; }

    /// <summary>
    /// Название группы терминалов
    /// </summary>
    [JsonProperty("name")] public string Name { get; set; }
}
