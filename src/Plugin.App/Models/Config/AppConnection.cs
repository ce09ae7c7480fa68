using System;

namespace Plugin.App.Models.Config;

/// <summary>
/// Информация о подключении терминала к мобильному приложению
/// </summary>
public class AppConnection
{
    /// <summary>
    /// Идентификатор терминала
    /// </summary>
    public Guid TerminalId { get; set; }
    
    /// <summary>
    /// Компонент ключа
    /// </summary>
    public string ComponentKey { get; set; }
    
    /// <summary>
    /// Последний момент
    /// </summary>
    public DateTime LastOnline { get; set; }
    
    /// <summary>
    /// Флаг отключения
    /// </summary>
    public bool Disconnected { get; set; }
    
    /// <summary>
    /// Имя устройства 
    /// </summary>
    public string DeviceName { get; set; }
}
