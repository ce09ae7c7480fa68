using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Plugin.Sdk.Wpf.Services;

/// <summary>
/// Ресурсы оформления представлений плагина (светлая или тёмная тема).
/// </summary>
public abstract class ResourceService
{
    private Dictionary<string, string> _colors = new();

    /// <summary>
    /// Используется ли тёмная тема.
    /// </summary>
    protected abstract bool IsDarkTheme { get; }

    /// <summary>
    /// Загрузить цвета темы.
    /// </summary>
    public void Load()
    {
        _colors = IsDarkTheme
            ? new Dictionary<string, string> { ["Primary"] = "#FF1E1E1E", ["Foreground"] = "#FFFFFFFF" }
            : new Dictionary<string, string> { ["Primary"] = "#FFFFFFFF", ["Foreground"] = "#FF000000" };
    }

    /// <summary>
    /// Добавить кисти темы в ресурсы представления.
    /// </summary>
    public void SetTheme(ResourceDictionary resources)
    {
        foreach (var color in _colors)
            resources[color.Key] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color.Value));
    }
}
