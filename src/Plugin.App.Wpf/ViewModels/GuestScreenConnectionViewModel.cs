/*
 * Shows a changing connection code for pairing a guest-screen device. A random 12-digit key is
 * registered with the payload client along with a fixed payload describing this terminal, and the
 * key and its QR image are then shown for binding. A one-second timer on the UI scheduler counts
 * ValueExpires down. When it reaches zero the QR is cleared and a new key is registered, and only
 * a successful registration restarts the countdown. The close command disposes the timer and
 * commands before closing the host view, and the info command shows a notification on the view's
 * dispatcher.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Plugin.Sdk.Wpf.Interfaces;
using System.Text;
using Plugin.App.Wpf.Views;
using Plugin.Sdk.Services;
using Plugin.App.Models.Config;
using System.Windows;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Plugin.App.Models.Payload;
using Clients.Payload.Models;
using Plugin.App.Helpers;
using TerminalService.Sdk.Interfaces;
using Plugin.Sdk.Extensions;
using System.Threading.Tasks;
using Clients.Payload.Interfaces;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Security.Cryptography;
using Plugin.Sdk.Wpf.ViewModels;

namespace Plugin.App.Wpf.ViewModels;

public class GuestScreenConnectionViewModel : ReactiveObject, IRoutableViewModel
{
    const string QRLoadingMessage = "Выполняется генерация QR кода";
    const string QRCodeTemplate = "{0}";

    private readonly CompositeDisposable _compositeDisposable = new();
    private readonly CancellationTokenSource _tokenSource = new();
    private readonly ILogger _logger;
    private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
    private readonly IDialogService _dialogService;
    private readonly IPayloadClient _payloadClient;
    /// <summary>
    /// Lifetime of each key; it is also sent inside the payload as whole minutes.
    /// </summary>
    private readonly TimeSpan _qrExpirationTime;

    /// <summary>
    /// Built once in the constructor and sent unchanged with every newly generated key.
    /// </summary>
    private readonly SetPayloadModel _payload;

    [Reactive] public string QRCodeValue { get; set; } = QRLoadingMessage;
    [Reactive] public TimeSpan ValueExpires { get; set; }
    [Reactive] public BitmapImage? QRCodeImage { get; set; }
    public ReactiveCommand<Unit, Unit> ShowInfoCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public string UrlPathSegment { get; }
    public IScreen HostScreen { get; }

    private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;

    public GuestScreenConnectionViewModel(IOperationService operationService,
        ITerminalServiceConfiguration terminalServiceConfiguration,
        IDialogService dialogService,
        ILogger logger,
        RemoteConfigurationService<GuestScreenConfig> configurationService,
        IPayloadClient payloadClient,
        IScreen screen)
    {
        _dialogService = dialogService;
        _payloadClient = payloadClient;
        _configurationService = configurationService;
        HostScreen = screen;
        _logger = logger;
        QRCodeImage = null;
        QRCodeValue = QRLoadingMessage;
        // The configured value is raised to at least 5 minutes: a setting of 3 gives 5 minutes,
        // and a setting of 10 gives 10.
        _qrExpirationTime = Math.Max(_configurationService.Get().AppSettings.QRCodeExpirationTime, 5).Minutes();
        // Starting at zero makes the first tick, one second after construction, register a key
        // straight away instead of counting down. Each tick's async work is wrapped in FromAsync
        // and concatenated, so a slow registration delays later ticks rather than overlapping
        // them.
        ValueExpires = TimeSpan.Zero;
        _payload = GeneratePayload(terminalServiceConfiguration, operationService, _qrExpirationTime);
        // Тикер без переполнения
        Observable
            .Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), RxApp.MainThreadScheduler)
            .Select(_ => Observable.FromAsync(() => RunQrCodeTickAsync()))
            .Concat()
            .Subscribe(_ => { }, ex => _logger.Error(ex, "QR Tick failed"), () => _logger.Information("QR Tick stream completed"))
            .DisposeWith(_compositeDisposable);

        CloseCommand = ReactiveCommand.CreateFromObservable(CloseCommandHandle).DisposeWith(_compositeDisposable);
        ShowInfoCommand = ReactiveCommand.CreateFromObservable(ShowInfoObservable).DisposeWith(_compositeDisposable);
        // ShowInfo already logs its own failures; this logs, at Information level, anything else
        // the command reports, so those errors are still observed.
        ShowInfoCommand.ThrownExceptions.Subscribe(ex =>
        {
            _logger?.Information(ex, ex.Message);
        }).DisposeWith(_compositeDisposable);
    }

    // Итерация таймера
    private async Task RunQrCodeTickAsync()
    {
        try
        {

            // Zero or below means the key has expired or none has been registered yet, including
            // after a failed registration, so every such tick retries with a fresh key.
            if (ValueExpires <= TimeSpan.Zero)
            {
                // Cleared before the await so the view shows the loading message while the
                // registration request is pending.
                ClearQRCode();
                await OnConnectionExpiredAsync();
                return;
            }
            // обновляем таймер в UI-потоке
            Dispatcher.Invoke(() => ValueExpires -= TimeSpan.FromSeconds(1));
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed so the tick stream keeps running; an exception
            // escaping here would end the Concat subscription.
            _logger.Error(ex, ex.Message);
        }
    }

    private void ClearQRCode()
    {
        QRCodeImage = null;
        QRCodeValue = QRLoadingMessage;
    }

    private async Task OnConnectionExpiredAsync()
    {
        string payloadKey = GenerateKey();
        // On failure nothing changes: ValueExpires stays zero and the next tick generates another
        // key. At the 5-minute minimum, a successful key lasts about 300 ticks.
        if (await TrySetPayload(payloadKey))
        {
            QRCodeValue = payloadKey;
            // The template only substitutes the key, so the QR encodes exactly the 12 digits shown
            // as text.
            QRCodeImage = QrCodeHelper.GenerateQrCode(string.Format(QRCodeTemplate, QRCodeValue));
            ValueExpires = _qrExpirationTime;
        }
    }

    private IObservable<Unit> CloseCommandHandle()
        => Observable.StartAsync(
                () => Task.Factory.StartNew(() =>
                {
                    // The work starts on a pool thread, but disposal and the window close are
                    // marshalled to the view's UI thread. Disposing the composite stops the tick
                    // timer and disposes both commands before the window closes.
                    Dispatcher.Invoke(() =>
                    {
                        _compositeDisposable?.Dispose();
                        (HostScreen as AppRouterScreen).View.Close();
                    });
                    
                }, _tokenSource.Token), RxApp.MainThreadScheduler);

    private void ShowInfo()
    {
        try
        {
            Dispatcher.Invoke(() =>
            {
                _dialogService.ShowNotification(
                        "Информация",
                        "Для подключения устройства гостевого экрана отсканируйте QR через 'Присоединить устройство' в настройках приложения, или введите номер подключения вручную, при успешном подключении отобразится нотификация",
                        "Закрыть");
            });
        }
        catch (Exception e)
        {
            _logger.Error(e, e.Message);
        }
    }

    private IObservable<Unit> ShowInfoObservable()
        => Observable.StartAsync(
            () => Task.Factory.StartNew(ShowInfo), RxApp.MainThreadScheduler);

    private string GenerateKey()
    {
        using var random = RandomNumberGenerator.Create();
        var sb = new StringBuilder(12);
        var buffer = new byte[1];

        // Rejection sampling discards bytes 250–255, so each digit 0–9 comes from exactly 25 byte
        // values. For example, byte 137 gives digit 7, while byte 253 is skipped and another byte
        // is drawn.
        while (sb.Length < 12)
        {
            random.GetBytes(buffer);
            if (buffer[0] < 250)
                sb.Append((buffer[0] % 10).ToString());
        }

        return sb.ToString();
    }

    private async Task<bool> TrySetPayload(string payloadKey)
        => await _payloadClient.SetInfoAsync(payloadKey, _payload) != null;

    private SetPayloadModel GeneratePayload(ITerminalServiceConfiguration terminalServiceConfiguration,
                                            IOperationService operationService,
                                            TimeSpan expiration)
    {
        // The host terminal, its group and its restaurant identify this point of sale, while the
        // device GUID and component key identify the terminal-service component.
        ITerminal terminal = operationService.GetHostTerminal();
        ITerminalsGroup terminalsGroup = operationService.GetHostTerminalsGroup();
        IRestaurant restaurant = operationService.GetHostRestaurant();

        return new()
        {
            Expiration = (int)expiration.TotalMinutes,
            Payload = new ConnectionPayload
            {
                Connection = new PayloadConnectionInfo
                {
                    TerminalId = terminalServiceConfiguration.DeviceGuid,
                    ComponentName = terminalServiceConfiguration.ComponentKey,
                },
                Iiko = new PayloadIIkoInfo
                {
                    Terminal = new PayloadTerminalInfo
                    {
                        Id = terminal.Id,
                        Name = terminal.Name
                    },
                    TerminalGroup = new PayloadTerminalGroupInfo
                    {
                        Id = terminalsGroup.Id,
                        Name = terminalsGroup.Name,
                    },
                    Restaurant = new PayloadRestaurantInfo
                    {
                        Name = restaurant.Name,
                        CompanyName = restaurant.CompanyName,
                        Address = restaurant.Address
                    },
                }
            }
        };
    }
}
