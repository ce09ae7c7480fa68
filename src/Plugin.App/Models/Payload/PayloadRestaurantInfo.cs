using Newtonsoft.Json;

namespace Plugin.App.Models.Payload;

/// <summary>
/// Информация о ресторане
/// </summary>
public class PayloadRestaurantInfo
{
    /// <summary>
    /// Название ресторана
    /// </summary>
    [JsonProperty("name")] public string Name { get; set; }

    /// <summary>
    /// Company name, written to JSON as "company_name" beside the restaurant name and address.
    /// </summary>
    [JsonProperty("company_name")] 
    public string CompanyName { get; set; }
    
    /// <summary>
    /// Адрес ресторана
    /// </summary>
    [JsonProperty("address")] public string Address { get; set; }
}
