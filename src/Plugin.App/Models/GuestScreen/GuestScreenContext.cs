using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Plugin.App.Models.GuestScreen;

/// <summary>
/// Корневой объект, содержащий основную информацию о заказе, клиенте и интерфейсе приложения.
/// </summary>
public class GuestScreenContext
{  
    /// <summary>
    /// Уникальный идентификатор терминала, на котором открыт заказ.
    /// </summary>
    [JsonProperty("terminalId")]
    public Guid TerminalId { get; set; }
    
    /// <summary>
    /// Текст приветствия, отображаемый на экране.
    /// </summary>
    [JsonProperty("greetingText")]
    public string GreetingText { get; set; }
    
    /// <summary>
    /// URL или путь к логотипу, отображаемому на экране приветствия.
    /// </summary>
    [JsonProperty("greetingLogoImage")]
    public string GreetingLogoImage { get; set; }
    
    /// <summary>
    /// Список URL изображений для акционного баннера.
    /// </summary>
    [JsonProperty("greetingPromoImages")]
    public List<string> GreetingPromoImages { get; set; }
    
    /// <summary>
    /// Текущий экран iiko (например Заказ пустой, редактирование, оплата и т.п).
    /// </summary>
    [JsonProperty("currentIikoScreen")]
    public string CurrentIikoScreen { get; set; }
    
    /// <summary>
    /// Флаг, указывающий, открыт ли заказ.
    /// </summary>
    [JsonProperty("orderOpened")]
    public bool OrderOpened { get; set; }
    
    /// <summary>
    /// Текущий заказ с клиентом на стороне iiko.
    /// </summary>
    [JsonProperty("order")]
    public Order Order { get; set; }
}
