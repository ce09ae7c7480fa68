namespace Plugin.Sdk.Wpf.Enums;

/// <summary>
/// Способ открытия окна модели представления.
/// </summary>
public enum ProcessAttachingType
{
    /// <summary>
    /// Не больше одного окна этой модели представления одновременно.
    /// </summary>
    Single
}
