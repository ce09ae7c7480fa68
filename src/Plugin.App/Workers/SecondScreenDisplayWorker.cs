/*
 * Keeps the guest-screen window in line with the configuration by polling. The base worker gets a
 * 10-second interval and is started from the constructor, and each Elapsed tick rereads the
 * config. When the plugin or its web view is disabled, a shown window is closed; otherwise a
 * missing window is opened through the view service.
 */
using System;
using Awesome.Worker.Base;
using Plugin.App.Interfaces;
using Plugin.App.Models.Config;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Services;
using Plugin.App.Wpf.ViewModels;
using Serilog;

namespace Plugin.App.Workers
{
    /// <summary>
    /// Воркер, отображающий гостевой экран на 2 мониторе.
    /// </summary>
    [Precreation]
    public class SecondScreenDisplayWorker : BaseWorker
    {
        private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
        private readonly IViewService _viewService;
        private GuestScreenConfig _config;
        private GuestScreenViewModel _guestScreenVM;

        public SecondScreenDisplayWorker(RemoteConfigurationService<GuestScreenConfig> configurationService,
            IViewService viewService, ILogger logger) : base(nameof(SecondScreenDisplayWorker), TimeSpan.FromSeconds(10), logger)
        {
            _configurationService = configurationService;
            _viewService = viewService;
            Start();
        }

        public override void Elapsed()
        {
            _config = _configurationService.Get();

            // Either switch being off closes the window; IsShown is checked first so
            // CloseGuestScreen runs only with a live view model.
            if (!_config.PluginEnabled || !_config.WebViewSettings.Enabled)
            {
                if (IsShown())
                    CloseGuestScreen();

                return;
            }

            if (!IsShown())
            {
                Logger.Information("Гостевой экран не отображен. Производится попытка запуска...");
                ShowGuestScreen();
            }
        }

        private void ShowGuestScreen()
        {
            try
            {
                // On failure the old view model stays, and since IsShown is false for it, the next
                // tick tries again.
                _guestScreenVM = _viewService.ShowGuestScreen();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Гостевой экран выдал ошибку: {ErMsg}.", e.Message);
            }
        }

        private void CloseGuestScreen()
        {
            _guestScreenVM.Close();
            _guestScreenVM = null;
        }

        private bool IsShown()
        {
            // A window whose dispatcher has begun shutting down counts as not shown, so it is
            // reopened on the next tick.
            return _guestScreenVM != null && _guestScreenVM.Dispatcher != null && !_guestScreenVM.Dispatcher.HasShutdownStarted;
        }
    }
}
