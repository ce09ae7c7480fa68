using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Plugin.App.Models.GuestScreen;

/// <summary>
/// Данные по лояльности
/// </summary>
public class LoyaltyData
{
    /// <summary>
    /// Предложения
    /// </summary>
    [JsonProperty("recommendations")]
    public List<Recomendation> Recomendations { get; set; }

    /// <summary>
    /// Акции
    /// </summary>
    [JsonProperty("promotions")]
    public List<Promotion> Promotions { get; set; }

    /// <summary>
    /// Текст приветствия клиента.
    /// </summary>
    [JsonProperty("anonymousGreetingText")]
    public string AnonymousGreetingText { get; set; }

    /// <summary>
    /// Текст для привлечения к лояльности.
    /// </summary>
    [JsonProperty("anonymousLoyaltyText")]
    public string AnonymousLoyaltyText { get; set; }

    /// <summary>
    /// QR код для анонимного чека.
    /// </summary>
    [JsonProperty("anonymousQrData")]
    public string AnonymousQrData { get; set; }

    /// <summary>
    /// Сообщение с приветственным текстом клиента.
    /// </summary>
    [JsonProperty("clientGreetingMessage")]
    public string ClientGreetingMessage { get; set; }

    /// <summary>
    /// Всего накоплено бонусов в системе лояльности.
    /// </summary>
    [JsonProperty("clientPointsTotal")]
    public int ClientPointsTotal { get; set; }

    /// <summary>
    /// Доступно бонусов к списанию.
    /// </summary>
    [JsonProperty("clientPointsAvailable")]
    public int ClientPointsAvailable { get; set; }

    /// <summary>
    /// Количество списанных бонусов в текущем заказе.
    /// </summary>
    [JsonProperty("orderPointsSpent")]
    public int OrderPointsSpent { get; set; }

    /// <summary>
    /// Количество бонусов, начисленных в текущем чеке.
    /// </summary>
    [JsonProperty("orderPointsEarned")]
    public int OrderPointsEarned { get; set; }

    /// <summary>
    /// Количество применённых акций.
    /// </summary>
    [JsonProperty("promotionsApplied")]
    public int PromotionsApplied { get; set; }

    /// <summary>
    /// Включалась ли система лояльности.
    /// </summary>
    [JsonProperty("loyaltyEnabled")]
    public bool LoyaltyEnabled { get; set; }

    /// <summary>
    /// Включено ли списание бонусов.
    /// </summary>
    [JsonProperty("bonusSpendEnabled")]
    public bool BonusSpendEnabled { get; set; }

    /// <summary>
    /// Включено ли начисление бонусов.
    /// </summary>
    [JsonProperty("bonusEarnEnabled")]
    public bool BonusEarnEnabled { get; set; }

    /// <summary>
    /// Названия применённых акций
    /// </summary>
    [JsonProperty("promotionsAppliedNames")]
    public List<string> PromotionsAppliedNames { get; set; }

    /// <summary>
    /// Сумма исключенной скидки
    /// </summary>
    [JsonProperty("exceptedDiscount")] 
    public decimal ExceptedDiscount { get; set; }

    /// <summary>
    /// Список ИД блюд которые не участвовали в расчете
    /// </summary>
    [JsonProperty("ignoredProductsIds")]
    public List<Guid> IgnoredProductsIds { get; set; }
}
