using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.App.Enums;

namespace Plugin.App.Models.GuestScreen;

/// <summary>
/// Информация о блюде в заказе на стороне iiko
/// </summary>
public class OrderItem
{
    /// <summary>
    /// Тип элемента заказа (Обычное блюдо, Связка)
    /// </summary>
    [JsonProperty("itemType")]
    public OrderItemType ItemType { get; set; }
    
    /// <summary>
    /// Основное блюдо
    /// </summary>
    [JsonProperty("primary")]
    public ProductItem Primary { get; set; }
    
    /// <summary>
    /// Дочерние блюда (Не обязательный параметр)
    /// </summary>
    [JsonProperty("secondary")]
    public ProductItem Secondary { get; set; }
    
    /// <summary>
    /// Модификаторы блюда
    /// </summary>
    [JsonProperty("modifiers")]
    public List<ModifierItem> Modifiers { get; set; }
}
