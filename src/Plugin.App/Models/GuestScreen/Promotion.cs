using System.Collections.Generic;
using Newtonsoft.Json;

namespace Plugin.App.Models.GuestScreen;

/// <summary>
/// Модель промоакций
/// </summary>
public class Promotion
{
    /// <summary>
    /// Название
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }
    
    /// <summary>
    /// Ссылка на изображение
    /// </summary>
    [JsonProperty("imageUrl")]
    public string ImageUrl { get; set; }
    
    /// <summary>
    /// Цена
    /// </summary>
    [JsonProperty("price")]
    public decimal Price { get; set; }
    
    /// <summary>
    /// Теги
    /// </summary>
    [JsonProperty("tags")]
    public List<string> Tags { get; set; } = new();
}
