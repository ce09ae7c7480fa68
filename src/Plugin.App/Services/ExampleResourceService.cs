using Plugin.App.Models.Config;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Services
{
    /// <summary>
    /// Сервис работы с ресурсами визуального интерфейса плагина.
    /// </summary>
    public class ExampleResourceService : ResourceService
    {
        /// <summary>
        /// Resources are loaded once, at construction.
        /// </summary>
        public ExampleResourceService(RemoteConfigurationService<GuestScreenConfig> config)
        {
            Load();
        }

        /// <inheritdoc />
        protected override bool IsDarkTheme => false;
    }
}
