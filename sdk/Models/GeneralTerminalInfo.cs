namespace Plugin.Sdk.Models;

/// <summary>
/// Общие сведения о терминале, на котором работает плагин.
/// </summary>
public class GeneralTerminalInfo
{
    /// <summary>
    /// Папка конфигураций плагина.
    /// </summary>
    public string ConfigsDirectoryPath { get; set; }
}
