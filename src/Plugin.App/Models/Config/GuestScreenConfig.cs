namespace Plugin.App.Models.Config;

/// <summary>
/// Конфигурация гостевого экрана
/// </summary>
public class GuestScreenConfig
{
    /// <summary>
    /// Включен ли плагин
    /// </summary>
    public bool PluginEnabled { get; set; } = true;
    
    /// <summary>
    /// UI константы
    /// </summary>
    public UiConstants UiConstants { get; set; } = new();
    
    /// <summary>
    /// Настройки лояльности
    /// </summary>
    public LoyaltySettings LoyaltySettings { get; set; } = new();
    
    /// <summary>
    /// Настройки WebView
    /// </summary>
    public WebViewSettings WebViewSettings { get; set; } = new();
    
    /// <summary>
    /// Настройки мобильного приложения
    /// </summary>
    public AppSettings AppSettings { get; set; } = new();
}
