namespace Plugin.App.Enums;

/// <summary>
/// Тип позиции заказа.
/// </summary>
public enum OrderItemType
{
    /// <summary>
    /// Блюдо.
    /// </summary>
    Product,

    /// <summary>
    /// Услуга.
    /// </summary>
    Service,

    /// <summary>
    /// Составное блюдо.
    /// </summary>
    Compound
}
