namespace Plugin.App.Models.Config;

/// <summary>
/// Настройки WebView
/// </summary>
public class WebViewSettings
{
    /// <summary>
    /// Включен ли WebView
    /// </summary>
    public bool Enabled { get; set; }
    
    /// <summary>
    /// HTML шаблон
    /// </summary>
    public string HtmlTemplate { get; set; }
}
