/*
 * Specializes the remote configuration service for GuestScreenConfig: dependencies pass straight
 * to the base, the config is stored under guest_screen_config.json, and Save substitutes the
 * default configuration when given null.
 */
using LazyCache;
using Plugin.App.Models.Config;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App.Services
{
    /// <summary>
    /// Сервис работы с удалённой конфигурацией плагина для визуального интерфейса.
    /// </summary>
    public sealed class GuestScreenRemoteConfigurationService : RemoteConfigurationService<GuestScreenConfig>
    {
        public GuestScreenRemoteConfigurationService(ITerminalService terminalService, GeneralTerminalInfo generalTerminal,
            IAppCache appCache, ILogger logger) : base(terminalService, generalTerminal, appCache, logger)
        {

        }

        protected override string ConfigFileName => "guest_screen_config.json";

        public override void Save(GuestScreenConfig config)
        {
            // A null config is replaced by the defaults, so base.Save always receives a config.
            config ??= GetDefaultConfig();
            base.Save(config);
        }

        protected override GuestScreenConfig GetDefaultConfig()
        {
            // Defaults: plugin enabled, web view disabled with no HTML template, and app settings
            // enabled with QRCodeExpirationTime 5, SessionExpirationTimeMinutes 400 and an empty
            // connection list.
            return new GuestScreenConfig
            {
                PluginEnabled = true,
                WebViewSettings = new WebViewSettings
                {
                    HtmlTemplate = null,
                    Enabled = false,
            },
                AppSettings = new AppSettings()
                {
                    Enabled = true,
                    QRCodeExpirationTime = 5,
                    Connections = new(),
                    SessionExpirationTimeMinutes = 400,
                }
            };
        }
    }
}
