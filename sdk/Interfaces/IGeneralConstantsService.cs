namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Общие константы плагина.
/// </summary>
public interface IGeneralConstantsService
{
    /// <summary>
    /// Тип выпуска: dev, test или market.
    /// </summary>
    string ReleaseType { get; }

    /// <summary>
    /// Лицензионный модуль плагина в iikoFront.
    /// </summary>
    int PluginLicenseModuleId { get; }

    /// <summary>
    /// Ключ компонента в сервисе терминалов.
    /// </summary>
    string ComponentKey { get; }
}
