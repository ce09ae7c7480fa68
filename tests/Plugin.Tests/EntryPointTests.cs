/*
 * Tests the plugin entry point and its workers on the in-memory front. Creating EntryPoint is
 * expected to add the connection button and the UpdateContext loyalty operation, and to point
 * WEBVIEW2_USER_DATA_FOLDER into the configs directory. Disposing it is expected to remove the
 * button and the operation. Further tests check that the button requires the ADMIN permission and
 * that the guest screen worker acts only when web view is enabled. The last test checks that a
 * BaseWorker keeps ticking after Elapsed throws.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Autofac;
using Awesome.Worker.Base;
using Plugin.App.Services;
using Plugin.App.Workers;
using Resto.Front.Api.InMemory;
using Serilog;
using Xunit;

namespace Plugin.Tests;

public class EntryPointTests
{
    private const string ConnectionButton = "Гостевой экран. Подключение приложения";

    [Fact]
    public void Start_adds_button_and_loyalty_operation_and_stop_removes_them()
    {
        var directory = Path.Combine(Path.GetTempPath(), "guest-screen-tests", Guid.NewGuid().ToString("N"));
        // The front's constructor sets the PluginContext services, so the EntryPoint created after
        // it uses this front.
        var front = new InMemoryFront(directory);
        var request = Encoding.UTF8.GetBytes("{}");

        var entryPoint = new EntryPoint();

        Assert.Equal(new[] { ConnectionButton }, front.Buttons);
        // Any non-empty answer to the "{}" request shows that the operation is registered.
        Assert.NotEmpty(front.CallExternalOperation(GeneralConstantsService.PluginLicense, "GuestScreenLoyalty", "UpdateContext", request));
        Assert.Equal(Path.Combine(directory, "UserDataFolder"), Environment.GetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER"));

        entryPoint.Dispose();

        Assert.Empty(front.Buttons);
        // Once the operation is removed, the stub throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => front.CallExternalOperation(
            GeneralConstantsService.PluginLicense, "GuestScreenLoyalty", "UpdateContext", request));
    }

    [Fact]
    public void Connection_button_checks_admin_permission_before_opening_the_dialog()
    {
        using var host = new PluginHost();
        using var entryPoint = new EntryPoint();

        // Without ADMIN among the front's permissions, a press is expected to log an error
        // notification and not open the dialog.
        host.Front.PressButton(ConnectionButton);
        Assert.True(host.LogContains("Уведомление Ошибка: Для конфигурации плагина необходимо использовать пин код"));
        Assert.False(host.LogContains("Открытие окна GuestScreenConnectionViewModel"));

        host.Front.Permissions.Add("ADMIN");
        host.Front.PressButton(ConnectionButton);
        Assert.True(host.LogContains("Открытие окна GuestScreenConnectionViewModel"));
    }

    [Fact]
    public void Guest_screen_worker_asks_for_the_screen_only_when_web_view_is_enabled()
    {
        using var host = new PluginHost();
        var worker = host.Container.Resolve<SecondScreenDisplayWorker>();

        // Web view is off in the default config, so no launch attempt is expected.
        worker.Elapsed();
        Assert.False(host.LogContains("Производится попытка запуска"));

        host.Configure(c => c.WebViewSettings.Enabled = true);
        worker.Elapsed();
        Assert.True(host.LogContains("Производится попытка запуска"));
        // No real guest screen exists under test, so either the "missing" or the "error" message
        // is accepted.
        Assert.True(host.LogContains("Гостевой экран отсутствует") || host.LogContains("Гостевой экран выдал ошибку"));
    }

    [Fact]
    public void Worker_goes_on_after_elapsed_throws()
    {
        using var host = new PluginHost();
        using var worker = new FailingWorker(host.Container.Resolve<ILogger>());

        worker.Start();

        // The worker ticks every 20 ms. A second run after the throwing first one shows the worker
        // goes on, and the exception message is expected in the log.
        PluginHost.WaitFor(() => worker.Runs >= 2);
        Assert.True(host.LogContains("Ошибка в воркере") && host.LogContains("сбой"));
    }

    private sealed class FailingWorker : BaseWorker
    {
        private int _runs;

        public FailingWorker(ILogger logger) : base(nameof(FailingWorker), TimeSpan.FromMilliseconds(20), logger)
        {
        }

        public int Runs => _runs;

        public override void Elapsed()
        {
            // Elapsed runs on the worker's thread while the test reads Runs, hence Interlocked.
            // Only the first run throws.
            if (Interlocked.Increment(ref _runs) == 1)
                throw new InvalidOperationException("сбой");
        }
    }
}
