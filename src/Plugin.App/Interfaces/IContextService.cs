using System;
using Plugin.App.Models.GuestScreen;

namespace Plugin.App.Interfaces;

/// <summary>
/// Сервис контекста гостевого экрана.
/// </summary>
public interface IContextService
{
    /// <summary>
    /// Событие изменения контекста плагина.
    /// </summary>
    IObservable<GuestScreenContext> ContextChanged { get; }

    /// <summary>
    /// Текущий контекст плагина.
    /// </summary>
    GuestScreenContext GuestScreenContext { get; }

    /// <summary>
    /// Отправить контекст устройству через сервис терминалов.
    /// </summary>
    void SendContext(Guid terminalId, string componentKey);
}
