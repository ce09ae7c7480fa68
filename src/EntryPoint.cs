/*
 * Sets up the plugin. EntryPoint passes FrontPlugin and GeneralConstantsService to its base class.
 * FrontPlugin.Configuration registers a cache, a context service and a loyalty service as
 * container singletons. Run then resolves the loyalty service and points WebView2 at a user data
 * folder under the plugin configuration path.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Autofac;
using LazyCache;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Services;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.Views;
using Plugin.Sdk;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api.Attributes;
using Serilog;

namespace Plugin
{
    [PluginLicenseModuleId(61040018)]
    public sealed class EntryPoint : EntryPointWpfV8<FrontPlugin, GeneralConstantsService>
    {
        protected override LoggerConfiguration GetLoggerConfiguration()
        {
            return new LoggerConfiguration();
        }

        public override ContainerBuilder PreBuild(ContainerBuilder builder, System.Reflection.Assembly assembly)
        {
            return base.PreBuild(builder, assembly);
        }
    }

    public class FrontPlugin : IFrontPlugin
    {
        public System.Collections.Generic.Dictionary<string, string> GetTags(IComponentContext context)
        {
            return new System.Collections.Generic.Dictionary<string, string>();
        }

        public void Configuration(ContainerBuilder builder)
        {
            // The cache is registered through a factory lambda, so its parameterless constructor
            // is used, and SingleInstance makes every resolve share that one object.
            builder.Register(context => new CachingService()).As<IAppCache>().SingleInstance();
            builder.RegisterType<ContextService>().As<IContextService>().SingleInstance();
            builder.RegisterType<LoyaltyService>().As<ILoyaltyService>().SingleInstance();
        }

        public void Run(IContainer container, CompositeDisposable subscription)
        {
            // The returned instance is discarded: resolving here only forces the singleton loyalty
            // service to be created at startup instead of on first use.
            container.Resolve<ILoyaltyService>();

            // WebView2 reads this process environment variable when it creates its environment, so
            // the folder only applies to WebView2 instances created after this call.
            Environment.SetEnvironmentVariable(
                "WEBVIEW2_USER_DATA_FOLDER",
                Path.Combine(GeneralConstantsService.PluginConfigPath, "UserDataFolder")
            );
        }

        public void Stop(IContainer container)
        {
        }
    }
}
