/*
 * Gives each test its own temporary configs directory, an in-memory front and an Autofac container
 * built from the plugin's own registrations. InMemoryFront's constructor sets the static
 * PluginContext services, and each host replaces them, so tests in the assembly run one at a time.
 * Configure loads the config, edits it and saves it. WaitFor polls for asynchronous results.
 * Dispose releases the container and deletes the directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Plugin.App.Models.Config;
using Plugin.Sdk.Services;
using Resto.Front.Api.InMemory;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests;

/// <summary>
/// Фронт в памяти и контейнер, собранный так же, как его собирает EntryPoint.
/// </summary>
internal sealed class PluginHost : IDisposable
{
    public PluginHost()
    {
        ConfigsDirectory = Path.Combine(Path.GetTempPath(), "guest-screen-tests", Guid.NewGuid().ToString("N"));
        Front = new InMemoryFront(ConfigsDirectory);

        // Плагин запускается и останавливается как в iikoFront; тесту нужен контейнер из его же регистраций.
        var entryPoint = new EntryPoint();
        // As EntryPointTests checks, disposing removes the button and loyalty operation that
        // start-up added, so the front holds no plugin registrations before the container is
        // built.
        entryPoint.Dispose();
        var builder = entryPoint.PreBuild(new ContainerBuilder(), typeof(EntryPoint).Assembly);
        new FrontPlugin().Configuration(builder);
        Container = builder.Build();
    }

    public string ConfigsDirectory { get; }

    public InMemoryFront Front { get; }

    public IContainer Container { get; }

    public RemoteConfigurationService<GuestScreenConfig> Configuration =>
        Container.Resolve<RemoteConfigurationService<GuestScreenConfig>>();

    public void Configure(Action<GuestScreenConfig> edit)
    {
        var config = Configuration.Load();
        edit(config);
        Configuration.Save(config);
    }

    public bool LogContains(string text) => Front.LogLines.Any(l => l.Contains(text));

    public static void WaitFor(Func<bool> condition)
    {
        // Up to 100 checks 50 ms apart, about 5 s. The last check is asserted, so a timeout fails
        // the test.
        for (var i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(50);
        Assert.True(condition());
    }

    public void Dispose()
    {
        // The container is released before its configs directory is deleted.
        Container.Dispose();
        if (Directory.Exists(ConfigsDirectory))
            Directory.Delete(ConfigsDirectory, true);
    }
}
