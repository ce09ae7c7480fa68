/*
 * Answers IGeneralConstantsService with fixed values for licensing, release identity, logging and
 * terminal-service connection. Each instance property returns a literal or a constant; the static
 * PluginConfigPath instead asks the front API's integration for its configs directory on every
 * read.
 */
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;

namespace Plugin.App.Services
{
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        public const int PluginLicense = 61040018;

        public const string Version = "0.6.1";

        /// <summary>
        /// Папка конфигураций плагина в iikoFront.
        /// </summary>
        public static string PluginConfigPath => PluginContext.Integration.GetConfigsDirectoryPath();

        /// <summary>
        /// Returns the PluginLicense constant, so static and interface callers see the same id.
        /// </summary>
        public int PluginLicenseModuleId => PluginLicense;

        public string IikoUserPin => "<USER_PIN>";

        public string ReleaseVersion => Version;

        public string SentryDsn => "<SENTRY_DSN>";

        public string ElkUrl => "https://logs.vendor.example";

        public string ProjectName => "iiko-vendor-guest-screen";

        public string ReleaseType => "market";

        public string AppMetricaToken => string.Empty;

        public string ComponentKey => "iiko-vendor-guest-screen";

        public string ComponentToken => "<COMPONENT_TOKEN>";

        public bool MqConnection => true;

        public int ConectionInterval => 1;
    }
}
