/*
 * Backs a WPF settings window for the guest screen: it loads a GuestScreenConfig through
 * RemoteConfigurationService, copies its fields into bindable [Reactive] properties, and on save
 * writes them back onto that same loaded object before storing it. Each user action is a
 * ReactiveCommand whose handler runs its work in a Task.Factory.StartNew task and delivers
 * completion on RxApp.MainThreadScheduler, while anything that touches the window goes through the
 * view's Dispatcher. Loading is started from the constructor, and saving edits the object loading
 * produced. Closing, and a save or default save that succeeds, dispose the shared
 * CompositeDisposable and close the window. A refresh command replaces the HTML template with a
 * generated page whose accent colour is random.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Serilog;
using Splat;
using Plugin.App.Models.Config;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Services;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Used as a ReactiveUI routable view model hosted by an IScreen; the window-closing paths
    /// expect that screen to be an AppRouterScreen.
    /// </summary>
    public class GuestScreenConfiguratorViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        private readonly ILogger _logger;
        private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
        /// <summary>
        /// Holds the object returned by the last load; SaveConfig mutates and saves this instance,
        /// so it is null until LoadCommand's task has run.
        /// </summary>
        private GuestScreenConfig _config;

        /// <summary>
        /// Its token is passed to every StartNew call and to the initial load, so cancelling it
        /// stops tasks that have not started yet.
        /// </summary>
        CancellationTokenSource _tokenSource = new();

        /// <summary>
        /// Resolves the dispatcher of the router's view window on each access; it yields null when
        /// HostScreen is not an AppRouterScreen.
        /// </summary>
        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        /// <summary>
        /// Collects the commands and their exception subscriptions so that one Dispose call on
        /// close releases them all.
        /// </summary>
        CompositeDisposable _compositeDisposable = new CompositeDisposable();

        public GuestScreenConfiguratorViewModel(
            ILogger logger,
            RemoteConfigurationService<GuestScreenConfig> configurationService,
            IScreen screen)
        {
            _configurationService = configurationService;
            HostScreen = screen;

            _logger = logger;

            // CreateFromObservable runs the handler's observable on each Execute; the five
            // commands below follow the same pattern and are all registered in
            // _compositeDisposable.
            LoadCommand = ReactiveCommand
                .CreateFromObservable(LoadCommandHandle)
                .DisposeWith(_compositeDisposable);

            CloseCommand = ReactiveCommand
                .CreateFromObservable(CloseCommandHandle)
                .DisposeWith(_compositeDisposable);

            SaveConfigCommand = ReactiveCommand
                .CreateFromObservable(SaveConfigObservable)
                .DisposeWith(_compositeDisposable);

            SaveDefaultCommand = ReactiveCommand
                .CreateFromObservable(SaveDefaultConfigObservable)
                .DisposeWith(_compositeDisposable);

            RefreshHtmlCommand = ReactiveCommand
                .CreateFromObservable(RefreshHtmlTemplate)
                .DisposeWith(_compositeDisposable);

            // SaveConfig and SaveDefaultConfig catch and log their own exceptions, so these
            // subscriptions receive only failures raised outside those try blocks.
            SaveConfigCommand
                .ThrownExceptions
                .Subscribe(WriteExceptionToLog)
                .DisposeWith(_compositeDisposable);

            SaveDefaultCommand
                .ThrownExceptions
                .Subscribe(WriteExceptionToLog)
                .DisposeWith(_compositeDisposable);

            RefreshHtmlCommand
                .ThrownExceptions
                .Subscribe(WriteExceptionToLog)
                .DisposeWith(_compositeDisposable);

            // Loads the configuration as soon as the view model is built; RunAsync turns the
            // command's observable into a task bound to _tokenSource, so the constructor returns
            // without waiting for the load.
            LoadCommand
                .Execute()
                .RunAsync(_tokenSource.Token);
        }

        /// <summary>
        /// Closes the window without saving anything the user edited.
        /// </summary>
        IObservable<Unit> CloseCommandHandle()
        {
            // The work runs in a task, but closing a WPF window needs the UI thread, hence the
            // Dispatcher.Invoke inside.
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    // Disposes the commands before closing the view; this runs while CloseCommand
                    // itself is executing, so the command is disposed from inside its own handler.
                    _compositeDisposable?.Dispose();

                    (HostScreen as AppRouterScreen).View.Close();
                });
            }, _tokenSource.Token), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Receives exceptions reported through the commands' ThrownExceptions streams.
        /// </summary>
        void WriteExceptionToLog(Exception ex)
        {
            // Logs at Information level and passes the exception's message as the message
            // template.
            _logger?.Information(ex, ex.Message);
        }

        /// <summary>
        /// The properties below mirror fields of GuestScreenConfig; the Fody [Reactive] weaver
        /// makes their setters raise change notifications for the bindings.
        /// </summary>
        [Reactive] public bool PluginEnabled { get; set; }

        [Reactive] public bool WebViewEnabled { get; set; }
        [Reactive] public string HtmlTemplate { get; set; }
        /// <summary>
        /// Kept as text for a text box; LoadCommandHandle fills it from an int and SaveConfig
        /// parses it back with int.Parse.
        /// </summary>
        [Reactive] public string AppSessionTimeout { get; set; }
        [Reactive] public bool AppEnabled { get; set; }
        [Reactive] public bool LoyaltyEnabled { get; set; }
        [Reactive] public bool BonusSpendEnabled { get; set; }
        [Reactive] public bool BonusEarnEnabled { get; set; }
        /// <summary>
        /// Read-only summary of connections built during load, never written back to the
        /// configuration.
        /// </summary>
        [Reactive] public string Subs { get; set; }

        /// <summary>
        /// Replaces HtmlTemplate with a freshly generated page; it only changes the property and
        /// saves nothing.
        /// </summary>
        public ReactiveCommand<Unit, Unit> RefreshHtmlCommand { get; }
        /// <summary>
        /// Writes the edited values and closes the window on success.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }
        /// <summary>
        /// Saves through the service with null instead of the edited configuration, then closes the
        /// window on success.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveDefaultCommand { get; }
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        /// <summary>
        /// Each run calls GetRandomHexColor anew, so repeated refreshes give the same page with a
        /// different section accent colour.
        /// </summary>
        IObservable<Unit> RefreshHtmlTemplate()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                HtmlTemplate = GenerateRandomizedHtmlTemplate();
            }, _tokenSource.Token), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Reads the configuration once and pushes each field into the matching bindable property.
        /// </summary>
        IObservable<Unit> LoadCommandHandle()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                // Load runs on the task's thread, not the UI thread, so the property setters below
                // also raise their notifications from that thread.
                _config = _configurationService.Load();

                // The null-conditional chain makes missing AppSettings or Connections count as no
                // connections; in that case Subs keeps its previous value.
                if (_config.AppSettings?.Connections?.Any() == true)
                {
                    // Each connection becomes four lines and entries are separated by a dashed
                    // line; two connections give two blocks with one separator between them.
                    Subs = string.Join("\n\n   -------------\n\n", _config.AppSettings.Connections.Select(x =>
                        $"TerminalId: {x.TerminalId}\n" +
                        $"DeviceName: {x.DeviceName}\n" +
                        $"ComponentKey: {x.ComponentKey}\n" +
                        $"Last online: {x.LastOnline} | Disconnected: {x.Disconnected}"));
                }

                // Unlike the connection check, these reads use LoyaltySettings, WebViewSettings
                // and AppSettings directly, so the loaded config must contain all three.
                LoyaltyEnabled = _config.LoyaltySettings.LoyaltyEnabled;
                BonusSpendEnabled = _config.LoyaltySettings.BonusSpendEnabled;
                BonusEarnEnabled = _config.LoyaltySettings.BonusEarnEnabled;
                PluginEnabled = _config.PluginEnabled;
                WebViewEnabled = _config.WebViewSettings.Enabled;
                HtmlTemplate = _config.WebViewSettings.HtmlTemplate;
                AppEnabled = _config.AppSettings.Enabled;
                // Converted to text with the current culture; SaveConfig reverses this with
                // int.Parse.
                AppSessionTimeout = _config.AppSettings.SessionExpirationTimeMinutes.ToString();
            }, _tokenSource.Token), RxApp.MainThreadScheduler);
        }


        /// <summary>
        /// Copies every editable property back onto the loaded _config and saves it, so any fields
        /// of the config without a property here keep their loaded values.
        /// </summary>
        void SaveConfig()
        {
            // Any failure, including _config still being null because loading has not finished, is
            // logged and leaves the window open.
            try
            {
                _config.PluginEnabled = PluginEnabled;
                _config.WebViewSettings.HtmlTemplate = HtmlTemplate;
                _config.WebViewSettings.Enabled = WebViewEnabled;
                _config.AppSettings.Enabled = AppEnabled;
                // int.Parse throws for empty or non-numeric text such as "" or "15m", and the
                // catch logs it; "15" becomes 15 minutes.
                _config.AppSettings.SessionExpirationTimeMinutes = int.Parse(AppSessionTimeout);
                _config.LoyaltySettings.LoyaltyEnabled = LoyaltyEnabled;
                _config.LoyaltySettings.BonusSpendEnabled = BonusSpendEnabled;
                _config.LoyaltySettings.BonusEarnEnabled = BonusEarnEnabled;
                // Save is called only after every field has been assigned, so a parse failure
                // above means nothing is saved.
                _configurationService.Save(_config);

                // Runs only after Save returns without throwing; the window is closed on the UI
                // thread as in CloseCommandHandle.
                Dispatcher.Invoke(() =>
                {
                    _compositeDisposable?.Dispose();

                    (HostScreen as AppRouterScreen).View.Close();
                });
            }
            catch (Exception e)
            {
                // Logged at Error level, unlike the Information level used by WriteExceptionToLog.
                _logger.Error(e, e.Message);
            }
        }
        /// <summary>
        /// Ignores every value in the form and does not touch _config.
        /// </summary>
        void SaveDefaultConfig()
        {
            try
            {
                // Whatever the service does with null decides what ends up stored; this code only
                // hands it over and then closes the window.
                _configurationService.Save(null);

                Dispatcher.Invoke(() =>
                {
                    _compositeDisposable?.Dispose();

                    (HostScreen as AppRouterScreen).View.Close();
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Wraps SaveDefaultConfig in a task so the command can run it off the UI thread; this
        /// StartNew call gets no cancellation token.
        /// </summary>
        IObservable<Unit> SaveDefaultConfigObservable()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(SaveDefaultConfig),
                RxApp.MainThreadScheduler);
        }


        /// <summary>
        /// Same wrapping for SaveConfig, also without the cancellation token the other handlers
        /// use.
        /// </summary>
        IObservable<Unit> SaveConfigObservable()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(SaveConfig),
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Part of IRoutableViewModel; the constructor does not assign it, so it stays null.
        /// </summary>
        public string UrlPathSegment { get; }
        public IScreen HostScreen { get; }

        /// <summary>
        /// Builds the guest-screen page as one C# interpolated verbatim string: doubled braces
        /// become literal CSS and JavaScript braces, doubled quotes become single quotes, and the
        /// only interpolated value is randomColor, used for the left border of every section title.
        /// JavaScript template parts written as ${{...}} come out as ${...}, so they are evaluated
        /// in the browser, not by C#.
        /// </summary>
        static string GenerateRandomizedHtmlTemplate()
        {
            var randomColor = GetRandomHexColor();

            // The page exposes setContextGuestScreen, which takes a JSON string with greeting
            // text, promo images, a logo and an order. The final total is the sum of quantity
            // times price minus discountAmount minus orderPointsSpent; items 2 at 150 and 1 at 80
            // give 380, and with discount 30 and 50 points spent the final total is 300. A missing
            // or empty item list slides the order panel off to the right and animates the totals
            // to 0. An item with no primary gets no row, but its index still counts, so numbering
            // can jump.
            return $@"
            <!DOCTYPE html>
            <html lang=""ru"">
            <head>
            <meta charset=""UTF-8"">
            <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
            <title>Гостевой экран заказа</title>
            <style>
                body {{
                    font-family: 'Arial', sans-serif;
                    margin: 0;
                    padding: 0;
                    display: flex;
                    height: 100vh;
                    background-color: #f8f8f8;
                    color: #333;
                }}

                .left-side {{
                    width: 70%;
                    height: 100%;
                    display: flex;
                    flex-direction: column;
                    background-color: #fff;
                }}

                .greeting {{
                    height: 10%;
                    padding: 20px;
                    font-size: 24px;
                    font-weight: bold;
                    color: #333;
                    display: flex;
                    align-items: center;
                    border-bottom: 1px solid #eee;
                }}

                .banner {{
                    height: 90%;
                    background-size: cover;
                    background-position: center;
                    position: relative;
                }}

                .banner-label {{
                    position: absolute;
                    bottom: 0;
                    left: 0;
                    right: 0;
                    background-color: rgba(0, 0, 0, 0.7);
                    color: white;
                    padding: 15px 20px;
                    font-size: 22px;
                    font-weight: bold;
                }}

                .right-side {{
                    width: 30%;
                    padding: 20px;
                    background-color: #fff;
                    display: flex;
                    flex-direction: column;
                    box-shadow: -2px 0 5px rgba(0,0,0,0.1);
                }}

                .logo {{
                    max-width: 100%;
                    max-height: 80px;
                    margin-bottom: 30px;
                    align-self: center;
                }}

                .order-status {{
                    font-size: 18px;
                    color: #666;
                    margin-bottom: 30px;
                    text-align: center;
                    font-style: italic;
                }}

                .order-items {{
                    flex-grow: 1;
                    margin-bottom: 20px;
                }}

                table {{
                    width: 100%;
                    border-collapse: collapse;
                }}

                th {{
                    padding: 12px 8px;
                    text-align: left;
                    border-bottom: 2px solid #ddd;
                    font-weight: bold;
                    color: #555;
                }}

                td {{
                    padding: 10px 8px;
                    text-align: left;
                    border-bottom: 1px solid #eee;
                }}

                .section-title {{
                    font-size: 18px;
                    font-weight: bold;
                    margin: 25px 0 15px 0;
                    color: #444;
                    border-left: 4px solid {randomColor};
                    padding-left: 10px;
                }}

                .totals {{
                    margin-top: auto;
                    background-color: #f9f9f9;
                    padding: 20px;
                    border-radius: 5px;
                }}

                .total-row {{
                    display: flex;
                    justify-content: space-between;
                    margin-bottom: 12px;
                    font-size: 16px;
                }}

                .total-label {{
                    color: #666;
                }}

                .total-value {{
                    font-weight: bold;
                }}

                .final-total {{
                    font-weight: bold;
                    font-size: 22px;
                    color: #d32f2f;
                    margin-top: 15px;
                    padding-top: 15px;
                    border-top: 1px solid #ddd;
                }}

                .bonuses-section {{
                    margin: 20px 0;
                    padding: 15px;
                    background-color: #f0f7ff;
                    border-radius: 5px;
                }}

                .bonus-row {{
                    display: flex;
                    justify-content: space-between;
                    margin-bottom: 10px;
                }}

                /* Анимации */
                .order-item {{
                    opacity: 0;
                    transform: translateY(20px);
                    transition: opacity 0.5s ease, transform 0.5s ease;
                }}

                    .order-item.visible {{
                        opacity: 1;
                        transform: translateY(0);
                    }}
            </style>
            </head>
            <body>
            <div class=""left-side"">
                <div class=""greeting"" id=""greeting"">Добро пожаловать!</div>
                <div class=""banner"" id=""marketingBanner"">
                    <div class=""banner-label"">РЕКОМЕНДУЕМ ПОПРОБОВАТЬ</div>
                </div>
            </div>

            <div id=""orderPanel"" class=""right-side"">
                <img class=""logo"" id=""companyLogo"" alt=""Логотип компании"">

                <div class=""order-status"">Формируем Ваш заказ...</div>

                <div class=""section-title"">3АКАЗ</div>
                <div class=""order-items"">
                    <table id=""orderItemsTable"">
                        <thead>
                            <tr>
                                <th>№</th>
                                <th>Название</th>
                                <th>Кол-во</th>
                                <th>Цена</th>
                                <th>Сумма</th>
                            </tr>
                        </thead>
                        <tbody id=""orderItemsBody"">
                        </tbody>
                    </table>
                </div>

                <div class=""section-title"">БОНУСНЫЕ БАЛЛЫ</div>
                <div class=""bonuses-section"">
                    <div class=""bonus-row"">
                        <span>Акций сработало:</span>
                        <span id=""earnedBonuses"">0</span>
                    </div>
                    <div class=""bonus-row"">
                        <span>Списано баллов:</span>
                        <span id=""spentBonuses"">0</span>
                    </div>
                </div>

                <div class=""section-title"">СУММА ЗАКАЗА</div>
                <div class=""totals"">
                    <div class=""total-row"">
                        <span class=""total-label"">Стоимость:</span>
                        <span class=""total-value"" id=""orderTotal"">0.00</span>
                    </div>
                    <div class=""total-row"">
                        <span class=""total-label"">Скидка:</span>
                        <span class=""total-value"" id=""discountAmount"">0.00</span>
                    </div>
                    <div class=""total-row final-total"">
                        <span>Итого:</span>
                        <span id=""finalTotal"">0.00</span>
                    </div>
                </div>
            </div>

            <script>
                // Функция для анимации чисел
                function animateValue(element, start, end, duration) {{
                    let startTimestamp = null;
                    const step = (timestamp) => {{
                        if (!startTimestamp) startTimestamp = timestamp;
                        const progress = Math.min((timestamp - startTimestamp) / duration, 1);
                        const value = progress * (end - start) + start;
                        element.textContent = value.toFixed(2);
                        if (progress < 1) {{
                            window.requestAnimationFrame(step);
                        }}
                    }};
                    window.requestAnimationFrame(step);
                }}

                // Метод для установки контекста экрана с анимациями
                function setContextGuestScreen(jsonContext) {{
                    try {{
                        const context = JSON.parse(jsonContext);

                        // Установка приветствия
                        if (context.greetingText) {{
                            document.getElementById('greeting').textContent = context.greetingText;
                        }}

                        // Установка маркетингового баннера
                        if (context.greetingPromoImages?.[0]) {{
                            document.getElementById('marketingBanner').style.backgroundImage = `url('${{context.greetingPromoImages?.[0]}}')`;
                        }}

                        // Установка логотипа компании
                        if (context.greetingLogoImage) {{
                            document.getElementById('companyLogo').src = context.greetingLogoImage;
                        }}

                        const orderPanel = document.getElementById('orderPanel');
                        const tbody = document.getElementById('orderItemsBody');

                        // Если orderItems null или не массив — скрываем панель с анимацией
                        if (!context.order?.orderItems || !Array.isArray(context.order?.orderItems) || context.order?.orderItems.length === 0) {{
                            // Запускаем анимацию скрытия
                            orderPanel.style.transition = 'transform 0.5s ease, opacity 0.3s ease';
                            orderPanel.style.transform = 'translateX(100%)';
                            orderPanel.style.opacity = '0';

                            // Очищаем таблицу и итоговые значения
                            tbody.innerHTML = '';
                            animateValue(document.getElementById('orderTotal'), 0, 0, 500);
                            animateValue(document.getElementById('discountAmount'), 0, 0, 500);
                            animateValue(document.getElementById('spentBonuses'), 0, 0, 500);
                            animateValue(document.getElementById('earnedBonuses'), 0, 0, 500);
                            animateValue(document.getElementById('finalTotal'), 0, 0, 500);

                            const statusElement = document.querySelector('.order-status');
                            statusElement.textContent = ""Формируем Ваш заказ..."";
                            statusElement.style.opacity = '0';
                            setTimeout(() => {{
                                statusElement.style.transition = 'opacity 0.5s ease';
                                statusElement.style.opacity = '1';
                            }}, 10);

                            return;
                        }}

                        // Если есть orderItems — проверяем, скрыта ли панель
                        else if (context.order?.orderItems && Array.isArray(context.order?.orderItems)) {{
                            const isHidden = orderPanel.style.transform === 'translateX(100%)';

                            if (isHidden || getComputedStyle(orderPanel).transform.includes('matrix')) {{
                                // Показываем панель с анимацией выезда
                                orderPanel.style.transition = 'transform 0.5s ease, opacity 0.3s ease';
                                orderPanel.style.transform = 'translateX(0)';
                                orderPanel.style.opacity = '1';
                            }}

                            // Сохраняем текущие значения для анимации
                            const currentOrderTotal = parseFloat(document.getElementById('orderTotal').textContent) || 0;
                            const currentFinalTotal = parseFloat(document.getElementById('finalTotal').textContent) || 0;
                            const currentSpentBonuses = parseFloat(document.getElementById('spentBonuses').textContent) || 0;
                            const currentEarnedBonuses = parseFloat(document.getElementById('earnedBonuses').textContent) || 0;

                            // Очищаем таблицу
                            tbody.innerHTML = '';

                            let newOrderTotal = 0;

                            // Добавляем позиции с анимацией появления
                            context.order?.orderItems.forEach((item, index) => {{
                                const row = document.createElement('tr');
                                row.className = 'order-item'; // Добавляем класс для анимации

                                const primary = item.primary;
                                if (!primary) return;

                                const itemTotal = primary.quantity * primary.price;
                                newOrderTotal += itemTotal;

                                row.innerHTML = `
                                    <td>${{index + 1}}</td>
                                    <td>${{primary.name}}</td>
                                    <td>${{primary.quantity}}</td>
                                    <td>${{primary.price.toFixed(2)}}</td>
                                    <td>${{itemTotal.toFixed(2)}}</td>
                                `;

                                tbody.appendChild(row);

                                // Запускаем анимацию появления строки с задержкой
                                setTimeout(() => {{
                                    row.classList.add('visible');
                                }}, 100 * index);
                            }});

                            // Расчет новых итоговых значений
                            const discount = context.order?.discountAmount || 0;
                            const spentBonuses = context.order?.loyalty?.orderPointsSpent || 0;
                            const earnedBonuses = context.order?.loyalty?.orderPointsEarned || 0;
                            const newFinalTotal = newOrderTotal - discount - spentBonuses;

                            // Анимация изменения итоговых значений
                            animateValue(document.getElementById('orderTotal'), currentOrderTotal, newOrderTotal, 1000);
                            animateValue(document.getElementById('discountAmount'), 0, discount, 1000);
                            animateValue(document.getElementById('spentBonuses'), currentSpentBonuses, spentBonuses, 1000);
                            animateValue(document.getElementById('earnedBonuses'), currentEarnedBonuses, earnedBonuses, 1000);

                            // Запускаем анимацию итоговой суммы после небольшой задержки
                            setTimeout(() => {{
                                animateValue(document.getElementById('finalTotal'), currentFinalTotal, newFinalTotal, 1000);
                            }}, 300);

                            // Обновляем статус заказа
                            const statusElement = document.querySelector('.order-status');
                            statusElement.textContent = context.order?.orderItems.length > 0
                                ? ""Ваш заказ сформирован""
                                : ""Формируем Ваш заказ..."";

                            // Анимация текста статуса
                            statusElement.style.opacity = '0';
                            setTimeout(() => {{
                                statusElement.style.transition = 'opacity 0.5s ease';
                                statusElement.style.opacity = '1';
                            }}, 10);
                        }}
                    }} catch (e) {{
                        console.error('Ошибка при обработке контекста:', e);
                    }}
                }}

                // Запускаем тестовую анимацию через 1 секунду после загрузки
                setTimeout(testAnimation, 1000);
            </script>
            </body>
            </html>";
        }

        /// <summary>
        /// Creates a colour string of the form #RRGGBB for the page's section-title accent.
        /// </summary>
        private static string GetRandomHexColor()
        {
            // A new Random is seeded on each call, so calls made close together can repeat the
            // same colour.
            var random = new Random();
            // Next's upper bound is exclusive, so each channel lies in 0 to 179, and the brightest
            // possible result is #B3B3B3.
            int r = random.Next(0, 180);
            int g = random.Next(0, 180);
            int b = random.Next(0, 180);

            // X2 writes each channel as two uppercase hex digits with a leading zero; r=10, g=171,
            // b=0 gives "#0AAB00".
            return $"#{r:X2}{g:X2}{b:X2}";
        }
    }
}
