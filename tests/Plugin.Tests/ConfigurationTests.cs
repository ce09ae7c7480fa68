/*
 * Tests the configuration service and the configurator view model, each against a fresh PluginHost
 * whose configs directory starts empty. The first test reads the defaults, saves and reloads a
 * config, and checks that Changed and Get give back the saved object. It then saves null. The
 * second test writes a file before the view model exists and polls until its properties reflect
 * it. It then runs the load and refresh commands and waits for their property-change
 * notifications. Last, it runs the generated template's animation script in Jint to check how the
 * final number is formatted.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Autofac;
using Plugin.App.Models.Config;
using Plugin.App.Wpf.ViewModels;
using ReactiveUI;
using Xunit;

namespace Plugin.Tests;

public class ConfigurationTests
{
    [Fact]
    public void Configuration_has_defaults_without_a_file_and_saves_and_loads_it()
    {
        using var host = new PluginHost();
        var service = host.Configuration;
        GuestScreenConfig changed = null;
        // Keeps the last config published by Changed, so the assertions after each Save can
        // inspect it.
        service.Changed.Subscribe(c => changed = c);

        // The directory is new and holds no file, so Load must give the defaults: plugin enabled,
        // web view off and a 400-minute session.
        var config = service.Load();
        Assert.True(config.PluginEnabled);
        Assert.False(config.WebViewSettings.Enabled);
        Assert.Equal(400, config.AppSettings.SessionExpirationTimeMinutes);

        config.WebViewSettings.HtmlTemplate = "<p>Меню</p>";
        service.Save(config);
        // Assert.Same shows that Save publishes, and Get returns, the very instance passed in
        // rather than a copy.
        Assert.Same(config, changed);
        Assert.Same(config, service.Get());
        Assert.Equal("<p>Меню</p>", service.Load().WebViewSettings.HtmlTemplate);

        // changed cannot still be config here, since config's template was set, so Save(null) must
        // publish a different object whose template is null.
        service.Save(null);
        Assert.Null(service.Load().WebViewSettings.HtmlTemplate);
        Assert.Null(changed.WebViewSettings.HtmlTemplate);
    }

    [Fact]
    public void Configurator_loads_the_saved_file_into_its_properties_and_generates_a_template_for_the_sent_context()
    {
        using var host = new PluginHost();
        // The file is written before the view model is resolved. The model loads asynchronously,
        // so the test polls its string property until it reads "90".
        host.Configure(c => c.AppSettings.SessionExpirationTimeMinutes = 90);
        var viewModel = host.Container.Resolve<GuestScreenConfiguratorViewModel>(new TypedParameter(typeof(IScreen), new TestScreen()));
        PluginHost.WaitFor(() => viewModel.AppSessionTimeout == "90");

        var raised = new ConcurrentQueue<string>();
        // From here on, every property-change name is recorded, so the waits below can tell when a
        // command has updated the model.
        viewModel.PropertyChanged += (_, e) => raised.Enqueue(e.PropertyName);
        host.Configure(c =>
        {
            c.LoyaltySettings.LoyaltyEnabled = true;
            c.AppSettings.Connections.Add(new AppConnection { DeviceName = "Планшет" });
        });
        // A ReactiveUI command runs only once its Execute observable is subscribed, hence the
        // empty Subscribe here and at the refresh command.
        viewModel.LoadCommand.Execute().Subscribe();
        PluginHost.WaitFor(() => raised.Contains(nameof(viewModel.LoyaltyEnabled)) && raised.Contains(nameof(viewModel.Subs)));
        // The connection added above is expected to appear in Subs as "DeviceName: Планшет".
        Assert.Contains("DeviceName: Планшет", viewModel.Subs);

        viewModel.RefreshHtmlCommand.Execute().Subscribe();
        PluginHost.WaitFor(() => raised.Contains(nameof(viewModel.HtmlTemplate)));
        Assert.Contains("context.greetingText", viewModel.HtmlTemplate);
        Assert.Contains("context.order?.loyalty?.orderPointsSpent", viewModel.HtmlTemplate);

        // Итоги анимируются до суммы с копейками.
        var script = viewModel.HtmlTemplate.Substring(viewModel.HtmlTemplate.IndexOf("function animateValue"));
        // Only the script from animateValue up to the marker comment is run. The fake
        // requestAnimationFrame calls its callback at once, with a timestamp that grows by 1000
        // each time, so the 1000 ms animation runs synchronously. element is a bare object that
        // collects textContent.
        var engine = new Jint.Engine().Execute("var t = 0; var window = { requestAnimationFrame: f => f(t += 1000) }; var element = {};")
            .Execute(script.Substring(0, script.IndexOf("// Метод для установки контекста")))
            .Execute("animateValue(element, 0, 12.5, 1000);");
        // Animating to 12.5 is expected to end on text with two decimals, "12.50".
        Assert.Equal("12.50", engine.Evaluate("element.textContent").ToString());
    }

    /// <summary>
    /// Gives the view model, through TypedParameter, the ReactiveUI screen it needs; it only
    /// supplies a router.
    /// </summary>
    private sealed class TestScreen : IScreen
    {
        public RoutingState Router { get; } = new();
    }
}
