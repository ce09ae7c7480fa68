using Newtonsoft.Json;

namespace Plugin.App.Models.GuestScreen;

/// <summary>
/// Модификатор блюда, выбранный клиентом
/// </summary>
public class ModifierItem
{
    /// <summary>
    /// Название модификатора блюда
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
    /// Цена модификатора блюда
    /// в рублях с учетом количества модификаторов
    /// </summary>
    [JsonProperty("price")]
    public decimal Price { get; set; }
}
