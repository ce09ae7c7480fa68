/*
 * A border that covers its area with white at alpha 0xC0, about 75% opaque, and centres a waiting
 * message in size-18 text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Plugin.Sdk.Wpf.Controls;

/// <summary>
/// Полупрозрачная подложка с надписью ожидания.
/// </summary>
public class WaitBorder : Border
{
    public WaitBorder()
    {
        Background = new SolidColorBrush(Color.FromArgb(0xC0, 0xFF, 0xFF, 0xFF));
        Child = new TextBlock
        {
            Text = "Пожалуйста, подождите...",
            FontSize = 18,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
    }
}
