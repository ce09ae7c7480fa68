using System.Collections.Generic;
using Newtonsoft.Json;

namespace Plugin.App.Models.GuestScreen;

/// <summary>
/// Рекомендация
/// </summary>
public class Recomendation 
{
    /// <summary>
    /// Название
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }
    
    /// <summary>
    /// Теги обязательно 2 элемента
    /// </summary>
    [JsonProperty("tags")]
    public List<string> Tags { get; set; }
    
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
    /// Вес
    /// </summary>
    [JsonProperty("weight")]
    public string Weight { get; set; }
    
    /// <summary>
    /// Тип веса. пример: г, л, шт.
    /// </summary>
    [JsonProperty("weightType")]
    public string WeightType { get; set; }
}
