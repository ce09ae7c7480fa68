using System.Collections.Generic;

namespace Plugin.App.Models.Config;

/// <summary>
/// Настройки мобильного приложения.
/// </summary>
public class AppSettings
{
    /// <summary>
    /// Срок действия QR-кода для подключения мобильного приложения
    /// </summary>
    public int QRCodeExpirationTime { get; set; } = 5;
    
    /// <summary>
    /// Включен ли подключение мобильного приложения к терминалу
    /// </summary>
    public bool Enabled { get; set; } = true;
    
    /// <summary>
    /// Время жизни сессии терминала
    /// </summary>
    public int SessionExpirationTimeMinutes { get; set; } = 400;

    /// <summary>
    /// Список подключений
    /// </summary>
    public List<AppConnection> Connections { get; set; } = new();
}
