using System;
using Plugin.App.Models.GuestScreen;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces;

/// <summary>
/// Сервис для работы с лояльностью.
/// </summary>
public interface ILoyaltyService
{
    /// <summary>
    /// Событие обновления данных лояльности плагином лояльности.
    /// </summary>
    IObservable<LoyaltyData> LoyaltyChanged { get; }

    /// <summary>
    /// Получить данные лояльности для заказа.
    /// </summary>
    LoyaltyData GetLoyaltyContext(IOrder order);
}
