using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.ViewModels;

/// <summary>
/// Экран модели представления: окно, в котором она показана.
/// </summary>
public class AppRouterScreen : IScreen
{
    public AppRouterScreen(Window view)
    {
        View = view;
    }

    public RoutingState Router { get; } = new();

    public Window View { get; }
}
