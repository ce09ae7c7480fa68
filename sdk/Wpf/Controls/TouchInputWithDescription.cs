/*
 * A user control holding one large text box whose text is exposed as a Text dependency property.
 * The inner binding is two-way and updates on every keystroke, and Text binds two-way by default,
 * so a bound view model sees each change as it is typed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Plugin.Sdk.Wpf.Controls;

/// <summary>
/// Поле ввода для сенсорного экрана.
/// </summary>
public class TouchInputWithDescription : UserControl
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(TouchInputWithDescription),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public TouchInputWithDescription()
    {
        var textBox = new TextBox { MinHeight = 40, FontSize = 18 };
        textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Text))
        {
            Source = this,
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });
        Content = textBox;
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
