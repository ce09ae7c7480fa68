/*
 * Hosts a WebView2 guest screen whose page is an HTML template taken from remote configuration.
 * Live state reaches the page only through an IWebViewBridge attached after construction. Until a
 * bridge is attached, configuration and context changes are ignored. Load prepares the WebView2
 * environment, maps the assets folder to a virtual host, arranges for the current context to be
 * pushed after every completed navigation, and then shows the template.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models.Config;
using Plugin.App.Models.GuestScreen;
using Plugin.App.Services;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Wpf.ViewModels;
public class GuestScreenViewModel : ReactiveObject, IRoutableViewModel
{
    private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
    private readonly GeneralTerminalInfo _generalTerminal;
    private readonly IContextService _contextService;
    private readonly ILogger _logger;
    /// <summary>
    /// Set later via AttachWebViewBridge and cleared by Dispose, so every event handler checks it
    /// before use.
    /// </summary>
    private IWebViewBridge _webViewBridge;

    [Reactive] public string ScreenTemplate { get; set; }

    public void AttachWebViewBridge(IWebViewBridge bridge)
    {
        _webViewBridge = bridge;
    }

    private readonly CompositeDisposable _disposables = new();

    public GuestScreenViewModel(GeneralTerminalInfo generalTerminal,
                            ILogger logger,
                            IScreen screen,
                            IContextService contextService,
                            RemoteConfigurationService<GuestScreenConfig> configurationService)
    {
        HostScreen = screen;
        _configurationService = configurationService;
        _generalTerminal = generalTerminal;
        _contextService = contextService;
        _logger = logger;
        ScreenTemplate = _configurationService.Get().WebViewSettings.HtmlTemplate;

        // A template change takes effect only when it differs from the current one. ScreenTemplate
        // is updated first so the navigation uses the new HTML. Changes arriving before a bridge
        // is attached are dropped, so ScreenTemplate keeps the value read at construction.
        _configurationService.Changed.Subscribe((config) =>
        {
            if (_webViewBridge == null)
                return;

            if (config.WebViewSettings.HtmlTemplate != this.ScreenTemplate)
            {
                this.ScreenTemplate = config.WebViewSettings.HtmlTemplate;
                _webViewBridge?.NavigateToHtmlAsync(ScreenTemplate);
            }
        }).DisposeWith(_disposables);

        // Each new context is forwarded to the page as it arrives.
        _contextService.ContextChanged.Subscribe(x =>
        {
            if (_webViewBridge is null)
                return;

            _webViewBridge.UpdateContext(x);
        });
    }

    public Dispatcher Dispatcher =>
        (HostScreen as AppRouterScreen).View.Dispatcher;

    public string UrlPathSegment => "GuestScreenView";
    public IScreen HostScreen { get; }
    public IViewManager ViewManager { get; }

    public void Close()
    {
        try
        {
            // Disposal and the window close run on the view's UI thread. Disposing stops the
            // configuration subscription, and any failure is logged rather than thrown.
            Dispatcher?.Invoke(() =>
            {
                _logger?.Information("Закрытие гостевого экрана...");

                _disposables?.Dispose();
                (HostScreen as AppRouterScreen).View.Close();
            });
        }
        catch (Exception e)
        {
            _logger?.Error(e, "Ошибка при закрытии гостевого экрана: {ErMsg}", e.Message);
        }
    }

    public IObservable<Unit> Load(WebView2 webView)
    {
        return Observable.FromAsync(async () =>
        {
            // WebView2 profile data is kept under the terminal's configs directory, in a
            // UserDataFolder subfolder.
            var userDataFolder = System.IO.Path.Combine(_generalTerminal.ConfigsDirectoryPath, "UserDataFolder");
            CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
            await webView.EnsureCoreWebView2Async(environment);

            // Lets the page load files from the GuestScreenAssets folder through this host name,
            // since HTML passed as a string has no base location of its own.
            webView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                "appassets.example",            // виртуальный хост
                System.IO.Path.Combine(_generalTerminal.ConfigsDirectoryPath, "GuestScreenAssets"), // путь к файлам
                CoreWebView2HostResourceAccessKind.Allow
            );

            if (webView != null && webView.CoreWebView2 != null)
            {
                // Runs after every navigation, including those caused by template changes, so each
                // freshly loaded page receives the current GuestScreenContext.
                webView.CoreWebView2.NavigationCompleted += (s, e) =>
                {
                    _webViewBridge.UpdateContext(_contextService.GuestScreenContext);
                };
                webView.NavigateToString(ScreenTemplate);
            }

            return Unit.Default;
        });
    }

    /// <summary>
    /// Clearing the bridge first makes any later config or context events return early.
    /// </summary>
    public void Dispose()
    {
        _webViewBridge = null;
        _disposables?.Dispose();
    }
}
