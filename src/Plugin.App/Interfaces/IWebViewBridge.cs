using Plugin.App.Models.GuestScreen;

namespace Plugin.App.Interfaces;

/// <summary>
/// Связь модели гостевого экрана со страницей в WebView2.
/// </summary>
public interface IWebViewBridge
{
    /// <summary>
    /// Передать контекст в setContextGuestScreen страницы.
    /// </summary>
    void UpdateContext(GuestScreenContext context);

    /// <summary>
    /// Открыть HTML-шаблон.
    /// </summary>
    void NavigateToHtmlAsync(string html);
}
