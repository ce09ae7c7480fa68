using System.Collections.Generic;
using Plugin.App.Models.GuestScreen;

namespace Plugin.App.Models.Config;

/// <summary>
/// UI константы
/// </summary>
public class UiConstants
{
    /// <summary>
    /// Список акций, которые будут отображаться на экране
    /// </summary>
    public List<Promotion> Promotions { get; set; } = new();
    
    /// <summary>
    /// Приветствие для неавторизованного клиента
    /// </summary>
    public string AnonymousGreetingText { get; set; }
    
    /// <summary>
    /// Описание системы лояльности для неавторизованного клиента
    /// </summary>
    public string AnonymousLoyaltyText { get; set; }
    
    /// <summary>
    /// Текст, который будет передан в QR код неавторизованного клиента
    /// </summary>
    public string AnonymousQrData { get; set; }
    
    /// <summary>
    /// Сообщение для клиента по различным событиям.
    /// Например: Неавторизованному клиенту отображается приветствие со ссылкой для авторизации
    /// </summary>
    public string ClientGreetingMessage { get; set; }
    
    /// <summary>
    /// Приветственный текст на гостевом экране
    /// </summary>
    public string GreetingText { get; set; }
    
    /// <summary>
    /// URl логотипа
    /// </summary>
    public string GreetingLogoImage { get; set; }

    /// <summary>
    /// URl изображения для баннера
    /// </summary>
    public List<string> GreetingPromoImages { get; set; }
}
