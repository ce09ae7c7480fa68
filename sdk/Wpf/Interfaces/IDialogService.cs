using System.Windows.Forms;
using Plugin.Sdk.Wpf.Enums;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Interfaces;

/// <summary>
/// Окна плагина: каждое в своём STA-потоке.
/// </summary>
public interface IDialogService
{
    /// <summary>
    /// Модальное уведомление с одной кнопкой.
    /// </summary>
    void ShowNotification(string title, string message, string buttonText);

    /// <summary>
    /// Модальный диалог модели представления; возвращает управление после закрытия окна.
    /// </summary>
    void ShowDialog<TViewModel>(ProcessAttachingType attachingType) where TViewModel : class, IRoutableViewModel;

    /// <summary>
    /// Окно модели представления поверх указанного экрана; возвращает модель представления.
    /// </summary>
    TViewModel Show<TViewModel>(ProcessAttachingType attachingType, Screen screen) where TViewModel : class, IRoutableViewModel;
}
