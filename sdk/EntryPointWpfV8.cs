/*
 * Starts an iikoFront plugin with a WPF interface. The constructor builds a Serilog logger that
 * also forwards to the front's plugin log. It then fills an Autofac container with SDK services
 * and with plugin-assembly classes chosen by name suffix, lets the plugin add its own
 * registrations and builds the container. Next it resolves every [Precreation] class before the
 * plugin runs. Dispose stops the plugin, then disposes the subscriptions handed to Run and, last,
 * the container. Type scanning skips classes that fail to load.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Clients.Payload;
using Clients.Payload.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Resto.Front.Api;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using TerminalService.Sdk;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk;

/// <summary>
/// Точка входа плагина iikoFront V8 с WPF-интерфейсом: собирает контейнер, создаёт [Precreation] классы и запускает плагин.
/// </summary>
public abstract class EntryPointWpfV8<TPlugin, TConstants> : Resto.Front.Api.IFrontPlugin
    where TPlugin : Interfaces.IFrontPlugin, new()
    where TConstants : IGeneralConstantsService, new()
{
    private readonly CompositeDisposable _subscription = new();
    private readonly TPlugin _plugin = new();
    private readonly ILogger _logger;
    private readonly IContainer _container;

    protected EntryPointWpfV8()
    {
        // GetLoggerConfiguration is virtual and called from this constructor, so an override runs
        // before the subclass constructor body.
        _logger = GetLoggerConfiguration().WriteTo.Sink(new FrontLogSink()).CreateLogger();
        // The scan covers the concrete entry point's assembly, not the SDK's.
        var builder = PreBuild(new ContainerBuilder(), GetType().Assembly);
        // Plugin registrations come after the SDK ones, and in Autofac the last registration of a
        // service wins by default, so the plugin can replace SDK services.
        _plugin.Configuration(builder);
        _container = builder.Build();

        // Представления берут сервис ресурсов из локатора Splat; создаётся при первом обращении.
        Splat.Locator.CurrentMutable.Register(() => _container.Resolve<ResourceService>(), typeof(ResourceService));

        // Resolving creates these objects eagerly and discards the result. Types registered
        // SingleInstance are kept by the container and reused by later resolves.
        foreach (var type in GetLoadableTypes(GetType().Assembly).Where(IsPrecreated))
            _container.Resolve(type);

        _plugin.Run(_container, _subscription);
        _logger.Information("Плагин запущен");
    }

    /// <summary>
    /// Настройка журнала плагина; журнал также пишет в журнал плагина iikoFront.
    /// </summary>
    protected virtual LoggerConfiguration GetLoggerConfiguration()
    {
        return new LoggerConfiguration().MinimumLevel.Information();
    }

    /// <summary>
    /// Регистрации SDK и классов сборки плагина.
    /// </summary>
    public virtual ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
    {
        // PluginContext must already be set up by the front when the entry point is constructed.
        var configsDirectory = PluginContext.Integration.GetConfigsDirectoryPath();
        // ExternallyOwned keeps container disposal from disposing these front-owned instances.
        builder.RegisterInstance(_logger).As<ILogger>().ExternallyOwned();
        builder.RegisterInstance(PluginContext.Operations).As<IOperationService>().ExternallyOwned();
        builder.RegisterInstance(PluginContext.Notifications).As<INotificationService>().ExternallyOwned();
        builder.RegisterType<TConstants>().As<IGeneralConstantsService>().SingleInstance();
        builder.RegisterInstance(new GeneralTerminalInfo { ConfigsDirectoryPath = configsDirectory });
        builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
        builder.RegisterInstance(new DeviceService(configsDirectory)).As<IDeviceService>();
        // The device GUID and component key are read at the first resolve and then kept, because
        // the registration is a single instance.
        builder.Register(c => new TerminalServiceConfiguration(
                c.Resolve<IDeviceService>().TryGetDeviceGuid(), c.Resolve<IGeneralConstantsService>().ComponentKey))
            .As<ITerminalServiceConfiguration>().SingleInstance();
        builder.RegisterType<TerminalServiceClient>().As<ITerminalService>().SingleInstance();
        builder.RegisterType<PayloadClient>().As<IPayloadClient>().SingleInstance();

        // Rules apply by type name. A class ending in "Service" becomes a singleton as itself and
        // its interfaces, one ending in "ViewModel" is new per resolve, and any other
        // [Precreation] class is a singleton. Independently, a class implementing IViewFor<T> is
        // also registered as that interface.
        foreach (var type in GetLoadableTypes(assembly).Where(t => t.IsClass && !t.IsAbstract && !t.IsNested))
        {
            if (type.Name.EndsWith("Service"))
            {
                var registration = builder.RegisterType(type).AsSelf().AsImplementedInterfaces().SingleInstance();
                // A service whose direct base class comes from the assembly holding
                // PrecreationAttribute is also registered as that base. SDK code resolving the
                // base type therefore gets the plugin's subclass.
                if (type.BaseType?.Assembly == typeof(PrecreationAttribute).Assembly)
                    registration.As(type.BaseType);
            }
            else if (type.Name.EndsWith("ViewModel"))
                builder.RegisterType(type).AsSelf();
            else if (IsPrecreated(type))
                builder.RegisterType(type).AsSelf().SingleInstance();

            var viewFor = type.GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IViewFor<>));
            if (viewFor != null)
                builder.RegisterType(type).As(viewFor);
        }

        return builder;
    }

    public void Dispose()
    {
        // The plugin stops while its subscriptions and services still exist, and the container
        // goes last.
        _plugin.Stop(_container);
        _subscription.Dispose();
        _logger.Information("Плагин остановлен");
        _container.Dispose();
    }

    private static bool IsPrecreated(Type type) => type.GetCustomAttribute<PrecreationAttribute>() != null;

    /// <summary>
    /// Типы сборки, которые удаётся загрузить (без WPF под Mono загружаются не все).
    /// </summary>
    private static Type[] GetLoadableTypes(Assembly assembly)
    {
        Type[] types;
        try
        {
            types = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            // Types that failed to load appear as null in this array and are filtered out below.
            types = e.Types;
        }

        return types.Where(t => t != null && CanLoad(t)).ToArray();
    }

    /// <summary>
    /// Под Mono класс с полями типов PresentationCore/PresentationFramework не загружается.
    /// </summary>
    private static bool CanLoad(Type type)
    {
        try
        {
            // Reading each field's type forces it to resolve, and any exception marks the class as
            // not loadable.
            return type.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .All(f => f.FieldType != null);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Приёмник Serilog, пишущий в журнал плагина iikoFront.
    /// </summary>
    private sealed class FrontLogSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage() + (logEvent.Exception == null ? "" : Environment.NewLine + logEvent.Exception);
            // Fatal and Error go to Error, Warning goes to Warn, and everything else goes to Info.
            if (logEvent.Level >= LogEventLevel.Error)
                PluginContext.Log.Error(message);
            else if (logEvent.Level == LogEventLevel.Warning)
                PluginContext.Log.Warn(message);
            else
                PluginContext.Log.Info(message);
        }
    }
}
