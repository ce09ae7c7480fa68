using Newtonsoft.Json;

namespace Plugin.App.Models.GuestScreen;

/// <summary>
/// Клиент, привязанный к заказу.
/// </summary>
public class Client
{
    /// <summary>
    /// Имя клиента.
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// Фамилия клиента.
    /// </summary>
    [JsonProperty("surname")]
    public string Surname { get; set; }

    /// <summary>
    /// Номер телефона.
    /// </summary>
    [JsonProperty("phoneNumber")]
    public string PhoneNumber { get; set; }

    /// <summary>
    /// Номер карты.
    /// </summary>
    [JsonProperty("cardNumber")]
    public string CardNumber { get; set; }
}
