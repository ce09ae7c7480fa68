/*
 * Hosts a WebView2 guest screen and acts as its view model's web-view bridge. Once loaded, it
 * hands itself to GuestScreenViewModel and lets the view model load the control. After that,
 * context updates are pushed as script calls and raw HTML can be navigated to. A one-slot
 * semaphore makes these two entry points take turns, and both marshal WebView2 work onto the UI
 * dispatcher.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Plugin.App.Interfaces;
using Plugin.App.Models.GuestScreen;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для GuestScreenView.xaml
    /// </summary>
    public partial class GuestScreenView : UserControl, IWebViewBridge, IViewFor<GuestScreenViewModel>
    {
        /// <summary>
        /// Initial count 1 and maximum 1 admit one caller at a time into UpdateContext or
        /// NavigateToHtmlAsync.
        /// </summary>
        private readonly SemaphoreSlim _webViewLock = new SemaphoreSlim(1, 1);

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(GuestScreenViewModel), typeof(GuestScreenView));

        public GuestScreenView()
        {
            InitializeComponent();
            var resourceService = Locator.Current?.GetService<ResourceService>();
            resourceService?.SetTheme(Resources);
        }

        public GuestScreenViewModel ViewModel
        {
            get => (GuestScreenViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (GuestScreenViewModel)value; }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Attaching first means the bridge is already set by the time the view model's Load
            // runs.
            ViewModel.AttachWebViewBridge(this);
            await ViewModel.Load(webView);
        }

        public async void UpdateContext(GuestScreenContext context)
        {
            await _webViewLock.WaitAsync();

            try
            {
                // Access to webView goes through the dispatcher because the WebView2 control
                // belongs to the UI thread.
                await Dispatcher.InvokeAsync(async () =>
                {
                    // Сериализация должна быть двойная
                    var serializedContext = JsonConvert.SerializeObject(
                        JsonConvert.SerializeObject(
                            context, 
                            new JsonSerializerSettings
                            {
                                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                                Formatting = Formatting.None
                            }
                        ),
                        new JsonSerializerSettings
                        {
                            Formatting = Formatting.None
                        }
                    );
                    // The outer serialization turns the camelCase JSON into a quoted string
                    // literal. A context with Total 5 becomes {"total":5} and then
                    // "{\"total\":5}", so the script reads setContextGuestScreen("{\"total\":5}");
                    // and the page function receives a string, not an object.
                    await webView.ExecuteScriptAsync($"setContextGuestScreen({serializedContext});");
                });
            }
            finally
            {
                _webViewLock.Release();
            }
        }

        public async void NavigateToHtmlAsync(string html)
        {
            await _webViewLock.WaitAsync();

            try
            {
                // Invoke waits until NavigateToString has been called on the UI thread, so the
                // lock is held across that call.
                this.Dispatcher.Invoke(() => webView.NavigateToString(html));
            }
            finally
            {
                _webViewLock.Release();
            }
        }
    }
}
