/*
 * Adds entries to the POS plugins menu and opens guest-screen dialogs when they are pressed. The
 * constructor resolves its services from the given lifetime scope and registers the buttons. Each
 * registration's disposable goes into one CompositeDisposable, so Dispose releases them together.
 * The connection button checks admin permission through the view manager passed with the click
 * before showing its dialog. The configurator button opens without that check. Both handlers log
 * any exception and swallow it, so a failure does not reach the menu callback's caller.
 */
using System;
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System.Reactive.Disposables;
using Plugin.Sdk.Wpf.Extensions;
using Serilog;

namespace Plugin.App.EventsHandlers;

[Precreation]
public sealed class PluginButtonHandler : IEventsHandler, IDisposable
{
    /// <summary>
    /// Holds the disposables returned by the menu registrations. Disposing it ends all of them at
    /// once.
    /// </summary>
    private readonly CompositeDisposable _subscription = new();
    private readonly ILifetimeScope _scope;
    private readonly IOperationService _operations;
    private readonly IViewService _viewService;
    private readonly IDialogService _dialogService;
    private readonly ILogger _logger;

    public PluginButtonHandler(ILifetimeScope lifetimeScope)
    {
        _operations = lifetimeScope.Resolve<IOperationService>();
        _viewService = lifetimeScope.Resolve<IViewService>();
        _dialogService = lifetimeScope.Resolve<IDialogService>();
        _logger = lifetimeScope.Resolve<ILogger>();
        _scope = lifetimeScope;
        
        // Resolved only to decide which buttons to register, so it is not kept as a field.
        var constantsService = _scope.Resolve<IGeneralConstantsService>();

        // The configurator button is added only when ReleaseType is exactly "dev" or "test". Any
        // other value, including null, skips it.
        if (constantsService.ReleaseType is "dev" or "test")
        {
            _operations.AddButtonToPluginsMenu("DEV | Конфигурация GuestScreen", OpenGuestScreenConfigurator)
                .DisposeWith(_subscription);
        }

        _operations.AddButtonToPluginsMenu("Гостевой экран. Подключение приложения", OpenGuestScreenConnection)
            .DisposeWith(_subscription);
    }

    private void OpenGuestScreenConfigurator((IViewManager ViewManager, IReceiptPrinter ReceiptPrinter) arg)
    {
        try
        {
            _viewService.ShowGuestScreenConfigurator();
        }
        catch (Exception e)
        {
            _logger.Error(e, e.Message);
        }
    }

    private void OpenGuestScreenConnection((IViewManager ViewManager, IReceiptPrinter ReceiptPrinter) arg)
    {
        try
        {
            // Users without admin rights get a notification dialog instead of the connection view.
            var isAdmin = arg.ViewManager.CheckAdminPermission();
            if (isAdmin)
            {
                _viewService.ShowGuestScreenConnection();
            }
            else
            {
                _dialogService.ShowNotification("Ошибка", "Для конфигурации плагина необходимо использовать пин код пользователя с правами администратора.",
                    "Назад");
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, e.Message);
        }
    }

    public void Dispose()
    {
        // CompositeDisposable tolerates repeated Dispose calls, so calling this twice is harmless.
        _subscription.Dispose();
        GC.SuppressFinalize(this);
    }
}
