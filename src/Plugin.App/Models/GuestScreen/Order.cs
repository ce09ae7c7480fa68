using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using Newtonsoft.Json.Converters;

namespace Plugin.App.Models.GuestScreen;


/// <summary>
/// Заказ на стороне iiko
/// </summary>
public class Order
{
    /// <summary>
    /// Список блюд
    /// </summary>
    [JsonProperty("orderItems")]
    public List<OrderItem> OrderItems { get; set; }

    /// <summary>
    /// Уникальный идентификатор заказа.
    /// </summary>
    [JsonProperty("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// Номер заказа.
    /// </summary>
    [JsonProperty("number")]
    public int Number { get; set; }

    /// <summary>
    /// Статус заказа.
    /// </summary>
    [JsonProperty("status")]
    [JsonConverter(typeof(StringEnumConverter))]
    public OrderStatus Status { get; set; }

    /// <summary>
    /// Состояние гостевого экрана (включена или выключена работа с бонусами и скидками).
    /// </summary>
    [JsonProperty("loyaltyEnabled")]
    public bool LoyaltyEnabled { get; set; }

    /// <summary>
    /// Данные по лояльности гостя в данном заказе
    /// </summary>
    [JsonProperty("loyalty")]
    public LoyaltyData Loyalty { get; set; }

    /// <summary>
    /// Клиент.
    /// </summary>
    [JsonProperty("client")]
    public Client Client { get; set; }

    /// <summary>
    /// Сумма скидки по заказу.
    /// </summary>
    [JsonProperty("discountAmount")]
    public decimal DiscountAmount { get; set; }
}
