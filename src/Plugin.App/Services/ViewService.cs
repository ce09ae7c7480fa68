/*
 * Opens the plugin's WPF windows through the dialog service, attaching each with
 * ProcessAttachingType.Single. ShowGuestScreen first looks for a non-primary display. When there
 * is none, it returns null without showing anything.
 */
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Interfaces;
using Serilog;

namespace Plugin.App.Services;

/// <summary>
/// Представление
/// </summary>
public class ViewService : IViewService
{
    private readonly IDialogService _dialogService;
    private readonly ILogger _logger;

    /// <summary>
    /// Конструктор класса <see cref="ViewService"/>
    /// </summary>
    public ViewService(
        IDialogService dialogService,
        ILogger logger)
    {
        _dialogService = dialogService;
        _logger = logger;
    }

    /// <inheritdoc /> 
    public void ShowGuestScreenConnection()
    {
        _dialogService.ShowDialog<GuestScreenConnectionViewModel>(ProcessAttachingType.Single);
    }

    /// <inheritdoc /> 
    public void ShowGuestScreenConfigurator()
    {
        _dialogService.ShowDialog<GuestScreenConfiguratorViewModel>(ProcessAttachingType.Single);
    }

    /// <inheritdoc /> 
    public GuestScreenViewModel ShowGuestScreen()
    {
        // Selects a screen whose Primary flag is false. With only one monitor, that monitor is
        // primary, so the result is null.
        var guestScreen = ScreenHelper.GetScreen(item => !item.Primary);
        if (guestScreen == null)
        {
            _logger.Information("Гостевой экран отсутствует, вывод QR кода для гостя не производится.");
            return null;
        }

        _logger.Debug("Сработал метод показа гостевого экрана.");

        // Returns the shown view model to the caller.
        return _dialogService.Show<GuestScreenViewModel>(ProcessAttachingType.Single, guestScreen);
    }
}
