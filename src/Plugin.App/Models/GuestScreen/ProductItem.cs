using System.Collections.Generic;
using Newtonsoft.Json;

namespace Plugin.App.Models.GuestScreen;

/// <summary>
/// Блюдо на стороне iiko
/// </summary>
public class ProductItem
{
    /// <summary>
    /// Название блюда
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// Количество без учета количества
    /// выбранных блюд в заказе
    /// </summary>
    [JsonProperty("quantity")]
    public int Quantity { get; set; }

    /// <summary>
    /// Цена блюда в рублях
    /// </summary>
    [JsonProperty("price")]
    public decimal Price { get; set; }


    /// <summary>
    /// Модификаторы блюда
    /// </summary>
    [JsonProperty("modifiers")]
    public List<ModifierItem> Modifiers { get; set; }
}
