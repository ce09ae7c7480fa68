using Plugin.App.Wpf.ViewModels;

namespace Plugin.App.Interfaces;

/// <summary>
/// Сервис окон плагина.
/// </summary>
public interface IViewService
{
    /// <summary>
    /// Показать окно подключения приложения.
    /// </summary>
    void ShowGuestScreenConnection();

    /// <summary>
    /// Показать окно конфигурации гостевого экрана.
    /// </summary>
    void ShowGuestScreenConfigurator();

    /// <summary>
    /// Показать гостевой экран на втором мониторе; null, если второго монитора нет.
    /// </summary>
    GuestScreenViewModel ShowGuestScreen();
}
