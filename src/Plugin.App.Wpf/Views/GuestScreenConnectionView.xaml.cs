/*
 * Binds the QR connection screen to GuestScreenConnectionViewModel. On activation it wires the
 * expiry countdown, the QR text and image, a wait overlay and two command buttons, and each
 * binding is disposed when the view deactivates. A theme from ResourceService is applied to the
 * control's resources when that service can be found.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Services;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для GuestScreenConnectionView.xaml
    /// </summary>
    public partial class GuestScreenConnectionView : UserControl, IViewFor<GuestScreenConnectionViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(GuestScreenConnectionViewModel), typeof(GuestScreenConnectionView));

        public GuestScreenConnectionView()
        {
            InitializeComponent();
            this.WhenActivated(RegisterBindings);
            // Both the locator and the service may be null, and in that case the theme step is
            // skipped and the XAML resources are left as they are.
            var resourceService = Locator.Current?.GetService<ResourceService>();
            resourceService?.SetTheme(Resources);
        }

        public GuestScreenConnectionViewModel ViewModel
        {
            get => (GuestScreenConnectionViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (GuestScreenConnectionViewModel)value; }

        private void RegisterBindings(CompositeDisposable disposable)
        {
            // The mm\:ss format shows only the minutes component of the TimeSpan. For example, 95
            // seconds appears as 01:35, while 1 hour 5 minutes appears as 05:00.
            this.OneWayBind(ViewModel, vm => vm.ValueExpires, v => v.QrExpirationTime.Text, x => x.ToString(@"mm\:ss"))
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, vm => vm.QRCodeValue, v => v.QrValue.Text)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, vm => vm.QRCodeImage, v => v.QrImage.Source)
                .DisposeWith(disposable);
            // The overlay shows while no image has been set. Hidden rather than Collapsed keeps
            // the overlay's layout space once the image arrives.
            this.WhenAnyValue(x => x.ViewModel.QRCodeImage).Select(image => image is null ? Visibility.Visible : Visibility.Hidden)
                .BindTo(this, x => x.WaitOverlay.Visibility)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, vm => vm.ShowInfoCommand, v => v.InfoButton)
                .DisposeWith(disposable);

            // While ShowInfoCommand runs, its IsExecuting flag drives the Visibility of this whole
            // control through TrueToHiddenConverter, not just the button's.
            this.WhenAnyObservable(x => x.ViewModel.ShowInfoCommand.IsExecuting)
            .BindTo(this, x => x.Visibility, vmToViewConverterOverride: new TrueToHiddenConverter())
            .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CloseButton)
                .DisposeWith(disposable);
        }
    }
}
