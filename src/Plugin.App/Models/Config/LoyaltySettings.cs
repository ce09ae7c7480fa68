namespace Plugin.App.Models.Config;

/// <summary>
/// Настройки системы лояльности
/// </summary>
public class LoyaltySettings
{
    /// <summary>
    /// Включена ли система лояльности
    /// </summary>
    public bool LoyaltyEnabled { get; set; }
    
    /// <summary>
    /// Включено ли начисление бонусов
    /// </summary>
    public bool BonusEarnEnabled { get; set; }
    
    /// <summary>
    /// Включено ли списание бонусов
    /// </summary>
    public bool BonusSpendEnabled { get; set; }
}
