/*
 * Hosts the guest-screen configuration form and wires its controls to a
 * GuestScreenConfiguratorViewModel through ReactiveUI. On each activation it two-way binds the
 * settings fields, attaches the save, save-default, close and refresh-HTML commands to their
 * buttons, and feeds each command's IsExecuting stream through TrueToHiddenConverter into this
 * control's Visibility. After building its XAML, the constructor applies a theme to its resources
 * when a ResourceService can be resolved.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    public partial class GuestScreenConfiguratorView : UserControl, IViewFor<GuestScreenConfiguratorViewModel>
    {
        /// <summary>
        /// Keeping ViewModel as a dependency property puts it in WPF's property system, so changes
        /// raise the notifications that ReactiveUI's bindings and activation observe.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(GuestScreenConfiguratorViewModel), typeof(GuestScreenConfiguratorView));

        public GuestScreenConfiguratorView()
        {
            InitializeComponent();
            // Each binding is added to the activation disposable, so it is removed on deactivation
            // and made again on the next activation.
            this.WhenActivated(disposable =>
            {
                // Bind is two-way: edits in these controls flow back into the view model, and
                // view-model changes update the controls.
                this.Bind(ViewModel, vm => vm.AppSessionTimeout, v => v.AppSessionTimeout.Text).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.PluginEnabled, x => x.PluginEnabled.IsChecked).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.WebViewEnabled, x => x.WebViewEnabled.IsChecked).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.AppEnabled, x => x.AppEnabled.IsChecked).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.LoyaltyEnabled, x => x.LoyaltyEnabledCheckBox.IsChecked).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.BonusSpendEnabled, x => x.BonusSpendEnabledCheckBox.IsChecked).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.BonusEarnEnabled, x => x.BonusEarnEnabledCheckBox.IsChecked).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Subs, x => x.SubsTextBox.Text).DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.SaveConfigCommand, x => x.ContinueButton).DisposeWith(disposable);
                // All three IsExecuting streams write the same Visibility property of this whole
                // control, so whichever command emitted last sets it.
                this.WhenAnyObservable(x => x.ViewModel.SaveConfigCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.SaveDefaultCommand, x => x.SaveDefaultButton).DisposeWith(disposable);
                this.WhenAnyObservable(x => x.ViewModel.SaveDefaultCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton).DisposeWith(disposable);

                this.BindCommand(ViewModel, vm => vm.RefreshHtmlCommand, v => v.RefreshHtmlButton).DisposeWith(disposable);
                this.WhenAnyObservable(x => x.ViewModel.RefreshHtmlCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                    .DisposeWith(disposable);
            });

            // If Locator.Current is null or no ResourceService is registered, the theme step is
            // skipped instead of throwing.
            var resourceService = Locator.Current?.GetService<ResourceService>();
            resourceService?.SetTheme(Resources);
        }

        public GuestScreenConfiguratorViewModel ViewModel
        {
            get => (GuestScreenConfiguratorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// The cast throws InvalidCastException for an object of any other type, while null passes
        /// through unchanged.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (GuestScreenConfiguratorViewModel)value;
        }
    }
}
