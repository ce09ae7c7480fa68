/*
 * Builds the guest-screen context from what the cashier has on screen and publishes it.
 * Screen-change notifications arrive on the thread pool and go through one executor. An order
 * screen, unless it shows a delivery order, starts a subscription that merges throttled changes of
 * that order with loyalty changes. Each such event rebuilds or patches GuestScreenContext through
 * a second executor, which ChangeContext and ChangeLoyaltyContext share. Rebuilds end in
 * NotifyChanged, which pushes to ContextChanged only when the context's JSON differs from the last
 * push. A non-order screen disposes the subscription and clears the order from the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Newtonsoft.Json;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models.Config;
using Plugin.App.Models.GuestScreen;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App.Services
{
    /// <summary>
    /// Сервис для взаимодействия с контекстом плагина.
    /// </summary>
    public class ContextService : IDisposable, IContextService
    {
        /// <summary>
        /// Used twice: the pay-screen wait polls at most 5 × 4 = 20 times at 250 ms (5 s), and
        /// after a Closed status is seen it sleeps a further 5 × 1000 ms.
        /// </summary>
        private const int OrderClosingWaitingTimeSec = 5;

        private readonly CompositeDisposable _subscription = new CompositeDisposable();
        /// <summary>
        /// Exposed only through AsObservable in ContextChanged, so subscribers can listen but not
        /// push; the only OnNext call is in NotifyChanged.
        /// </summary>
        private readonly ISubject<GuestScreenContext> _contextChanged = new Subject<GuestScreenContext>();
        private readonly Guid _terminalId;
        /// <summary>
        /// Separate executors: screen changes go through this one, while ChangeContext and
        /// ChangeLoyaltyContext both submit to _changeContextExecutor.
        /// </summary>
        private readonly SyncLastCallExecutor _screenChangeExecutor;
        private readonly SyncLastCallExecutor _changeContextExecutor;
        private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
        private readonly ITerminalService _terminalService;
        private readonly INotificationService _notificationService;
        private readonly IOperationService _operationService;
        private readonly ILoyaltyService _loyaltyService;
        private readonly ILogger _logger;
        /// <summary>
        /// Change events for the tracked order pass on only after 400 ms with no further change, so
        /// a burst of edits yields one rebuild with the last state; loyalty events bypass this
        /// delay.
        /// </summary>
        private readonly TimeSpan _orderChangedThrottleValue = TimeSpan.FromMilliseconds(400);
        /// <summary>
        /// Order and loyalty subscription for the order on screen; null when no order screen is
        /// active, and reset to null by TryClearOrderSubscription.
        /// </summary>
        private IDisposable _orderSubscription;
        /// <summary>
        /// Latest screen from OnScreenChanged; ChangeContext reads its type name into
        /// CurrentIikoScreen, so it must be set before any ChangeContext call.
        /// </summary>
        private IScreen _currentScreen;
        /// <summary>
        /// JSON of the context as last pushed to subscribers; NotifyChanged compares against it to
        /// suppress pushes of an unchanged context.
        /// </summary>
        private string _lastContextJson;

        /// <summary>
        /// Событие изменения контекста плагина.
        /// </summary>
        public IObservable<GuestScreenContext> ContextChanged => _contextChanged.AsObservable();

        /// <summary>
        /// Глобальный контекст плагина.
        /// </summary>
        public GuestScreenContext GuestScreenContext { get; private set; }

        public ContextService(
            RemoteConfigurationService<GuestScreenConfig> configurationService,
            ITerminalService terminalService,
            INotificationService notificationService,
            IDeviceService deviceService,
            IOperationService operationService,
            ILoyaltyService loyaltyService,
            ILogger logger)
        {
            _terminalService = terminalService;
            _configurationService = configurationService;
            _notificationService = notificationService;
            _operationService = operationService;
            _loyaltyService = loyaltyService;
            _logger = logger;
            _screenChangeExecutor = new SyncLastCallExecutor(_logger, nameof(OnScreenChanged));
            _changeContextExecutor = new SyncLastCallExecutor(_logger, nameof(ChangeContext));

            // ObserveOn moves screen handling onto thread-pool threads, so the blocking wait in
            // WaitOrderClosing does not hold the thread that raised the notification.
            _subscription.Add(_notificationService.ScreenChanged
                .ObserveOn(ThreadPoolScheduler.Instance)
                .Subscribe(OnScreenChanged));

            _terminalId = deviceService.TryGetDeviceGuid();
            GuestScreenContext = new GuestScreenContext
            {
                TerminalId = _terminalId,
            };
            // The context starts with the nameless greeting and a placeholder order with empty
            // client and loyalty, then is pushed once; with no earlier snapshot the JSON always
            // differs, so this first NotifyChanged emits.
            SetUiConstants(null);
            InitializeOrder();
            NotifyChanged();
            _lastContextJson = JsonConvert.SerializeObject(GuestScreenContext);
        }

        /// <inheritdoc />
        public void SendContext(Guid terminalId, string componentKey)
        {
            // Sends the current context to the given terminal and component as a
            // "gs_update_context" task.
            _terminalService.CreateTaskAsync(terminalId, componentKey, "gs_update_context", GuestScreenContext);
        }

        /// <summary>
        /// Вызывает изменение контекста плагина при изменении экрана.
        /// </summary>
        private void OnScreenChanged(IScreen screen)
        {
            _logger.Debug("Current Screen: {0}", screen.GetType().Name);
            _screenChangeExecutor.Execute(
                () =>
                {
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    _logger.Information("ScreenChanged {screenName} начал выполнение", screen.GetType().Name);
                    // The leading "I" is stripped from the interface name to match
                    // CurrentIikoScreen, which holds a concrete type name. When the cashier leaves
                    // the pay screen for a non-order screen or a different order, the handler
                    // first waits for the paid order to close before the context is cleared or
                    // replaced.
                    if (GuestScreenContext.CurrentIikoScreen == nameof(IOrderPayScreen).Substring(1))
                    {
                        if (!(screen is IScreenWithOrder s) || s.Order.Id != GuestScreenContext.Order.Id)
                            WaitOrderClosing();
                    }

                    // Stored before the switch so that the ChangeContext calls below record this
                    // screen's name.
                    _currentScreen = screen;
                    switch (screen)
                    {
                        case IScreenWithOrder screenWithOrder:
                            {
                                // Delivery orders are not shown: any tracked order is dropped and
                                // its context cleared.
                                if (screenWithOrder.Order is IDeliveryOrder)
                                {
                                    TryClearOrderSubscription();
                                    return;
                                }

                                // Disposes the previous order's subscription without clearing the
                                // context, so the screen keeps its content until the new order
                                // replaces it; afterwards the field is null unless disposal threw,
                                // so a new subscription is built here.
                                TryClearOrderSubscription(false);
                                if (_orderSubscription == null)
                                {
                                    _logger.Information("Начата работа с заказом {Num}:{Id}", screenWithOrder.Order.Number, screenWithOrder.Order.Id);
                                    // Makes sure a placeholder Order exists before the context is
                                    // rebuilt.
                                    InitializeOrder();
                                    if (screenWithOrder.Order != null)
                                    {
                                        // The context is built from what the operation service
                                        // returns for this id; if that is null, ChangeContext
                                        // clears the order from the context.
                                        ChangeContext(_operationService.TryGetOrderById(screenWithOrder.Order.Id));
                                        // Order changes are boxed to object so they can be merged
                                        // with loyalty data into one stream; only changes of this
                                        // screen's order pass, throttled, and the handler
                                        // dispatches on the runtime type.
                                        _orderSubscription = _notificationService.OrderChanged
                                            .Select(args => (object)args.Entity)
                                            .Where(o => ((IOrder)o).Id.Equals(screenWithOrder.Order.Id))
                                            .Throttle(_orderChangedThrottleValue)
                                            .Merge(_loyaltyService.LoyaltyChanged.Select(data => (object)data))
                                            .Subscribe(
                                                evt =>
                                                {
                                                    switch (evt)
                                                    {
                                                        case IOrder order:
                                                            _logger.Debug("Сработало событие изменения заказа");
                                                            ChangeContext(order);
                                                            return;
                                                        case LoyaltyData loyalty:
                                                            _logger.Debug("Сработало событие изменения лояльности");
                                                            ChangeLoyaltyContext(loyalty);
                                                            return;
                                                    }
                                                });
                                    }
                                    else
                                    {
                                        _logger.Error("Order was null");
                                    }
                                }

                                break;
                            }
                        default:
                            // Any non-order screen ends work with the current order and clears it
                            // from the context.
                            TryClearOrderSubscription();
                            break;
                    }
                    _logger.Information("ScreenChanged {screenName} завершен, время работы - {Sw}", screen.GetType().Name, sw.Elapsed.TotalMilliseconds.ToString("F3"));
                },
                screen.GetType().Name);
        }

        /// <summary>
        /// Метод, ожидающий завершение оплаты заказа.
        /// </summary>
        private void WaitOrderClosing()
        {
            _logger.Verbose("OnScreenChanged заблокирован, ожидание оплаты заказа");
            // Polls every 250 ms for up to 5 s; on seeing Closed it holds a further 5 s before
            // returning, so the block lasts at most about 10 s. If Closed never appears, it
            // returns after the 20th poll and the screen change proceeds anyway.
            for (var i = 0; i < OrderClosingWaitingTimeSec * 4; i++)
            {
                if (GuestScreenContext.Order.Status == OrderStatus.Closed)
                {
                    Thread.Sleep(OrderClosingWaitingTimeSec * 1000);
                    return;
                }

                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// <inheritdoc cref="ChangeContext"/>
        /// </summary>
        private void ChangeLoyaltyContext(LoyaltyData loyalty)
        {
            // Submitted to the same executor as ChangeContext, so loyalty patches and order
            // rebuilds go through one path.
            _changeContextExecutor.Execute(
                () =>
                {
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    _logger.Information($"Начал выполнение метод изменения контекста лояльности");
                    // Without an order in the context there is nothing to attach loyalty to.
                    if (GuestScreenContext?.Order == null)
                        return;

                    GuestScreenContext.Order.Loyalty = loyalty;
                    if (GuestScreenContext?.Order?.Id != null)
                    {
                        // The discount is recomputed from a fresh copy of the order as applied
                        // discounts plus the expected loyalty discount, e.g. 120 applied and 30
                        // expected gives 150, even on the pay screen. If the order is not found,
                        // the previous DiscountAmount stays.
                        var order = _operationService.TryGetOrderById(GuestScreenContext.Order.Id);
                        if (order != null)
                        {
                            GuestScreenContext.Order.DiscountAmount = GetDiscountAmount(order) + loyalty.ExceptedDiscount;
                        }
                    }
                    NotifyChanged();
                    _logger.Information("Метод изменения лояльности завершен, время работы - {Sw}", sw.Elapsed.TotalMilliseconds.ToString("F3"));
                },
                nameof(ChangeLoyaltyContext));
        }

        /// <summary>
        /// Попытка выполнить отписку от контекста заказа при его удалении.
        /// </summary>
        private void TryClearOrderSubscription(bool clearContext = true)
        {
            try
            {
                // Acts only when a subscription exists, so calls after the first do nothing.
                if (_orderSubscription != null)
                {
                    _logger.Information($"Закончена работа с заказом, произошла отписка от контекста заказа");
                    // Clearing runs ChangeContext(null) through the context executor, which sets
                    // OrderOpened to false and Order to null.
                    if (clearContext)
                        ChangeContext(null);
                    _orderSubscription?.Dispose();
                    _orderSubscription = null;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Произошла ошибка: {ErMsg}", e.Message);
            }
        }

        /// <summary>
        /// Установить константы пользовательского интерфейса.
        /// </summary>
        /// <param name="clientName">Имя Фамилия клиента.</param>
        private void SetUiConstants(string clientName)
        {
            // The configuration is read on every call, so greeting changes apply at the next
            // context rebuild.
            var config = _configurationService.Get();
            var uiConstants = config.UiConstants;

            // Example: with GreetingText "Welcome", a null or blank name gives "Welcome!" and
            // "Anna Smith" gives "Welcome, Anna Smith!".
            GuestScreenContext.GreetingText = string.IsNullOrWhiteSpace(clientName)
                ? uiConstants.GreetingText + "!"
                : uiConstants.GreetingText + ", " + clientName + "!";
            GuestScreenContext.GreetingPromoImages = uiConstants.GreetingPromoImages;
            GuestScreenContext.GreetingLogoImage = uiConstants.GreetingLogoImage;
        }

        /// <summary>
        /// Изменить контекст плагина.
        /// </summary>
        /// <param name="order">Заказ плагина, при наличии. Если отсутствует - null.</param>
        private void ChangeContext(IOrder order)
        {
            _changeContextExecutor.Execute(
                () =>
                {
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    _logger.Information("Начал выполнение метод изменения контекста для заказа {Num}:{Id}", order?.Id, order?.Number);
                    try
                    {
                        // The screen name is recorded first because the discount rule below and
                        // the pay-screen check in OnScreenChanged read it.
                        GuestScreenContext.CurrentIikoScreen = _currentScreen.GetType().Name;
                        // Resets the greeting to the nameless form; GetClientInfo replaces it
                        // later when the order has a known client.
                        SetUiConstants(null);
                        if (order == null)
                        {
                            GuestScreenContext.OrderOpened = false;
                            GuestScreenContext.Order = null;
                        }
                        else
                        {
                            // A closed order only updates Status on the existing context order and
                            // publishes; items, totals and client keep their last values, and this
                            // is the status WaitOrderClosing polls for.
                            if (order.Status == OrderStatus.Closed)
                            {
                                GuestScreenContext.Order.Status = order.Status;
                                NotifyChanged();
                                return;
                            }

                            GuestScreenContext.OrderOpened = true;
                            // The new Order gets its Loyalty first because GetItemsFromOrder reads
                            // Loyalty.IgnoredProductsIds from this object to drop ignored
                            // products.
                            GuestScreenContext.Order = new Order
                            {
                                Loyalty = _loyaltyService.GetLoyaltyContext(order)
                            };
                            _logger.Information("Сбор лояльности для конекста заказа {Num}:{Id} завершен, время работы - {Sw}", order?.Id, order?.Number, sw.Elapsed.TotalMilliseconds.ToString("F3"));
                            GuestScreenContext.Order.Id = order.Id;
                            GuestScreenContext.Order.Number = order.Number;
                            GuestScreenContext.Order.Status = order.Status;
                            GuestScreenContext.Order.OrderItems = GetItemsFromOrder(order);
                            GuestScreenContext.Order.DiscountAmount = GetDiscountAmount(order);
                            GuestScreenContext.Order.Client = GetClientInfo(order);
                            // Outside the pay screen a nonzero expected loyalty discount is added
                            // to the applied discounts, e.g. 100 applied and 25 expected gives 125
                            // before payment and 100 on the pay screen.
                            if (GuestScreenContext.CurrentIikoScreen != nameof(IOrderPayScreen).Substring(1) &&
                                GuestScreenContext.Order?.Loyalty?.ExceptedDiscount != 0)
                            {
                                GuestScreenContext.Order.DiscountAmount += GuestScreenContext.Order.Loyalty.ExceptedDiscount;
                            }
                        }

                        // NotifyChanged skips the push when the rebuilt context serializes to the
                        // same JSON as the last push.
                        NotifyChanged();
                        _logger.Information("Сбор контекста для заказа {Num}:{Id} завершен, время работы - {Sw}", order?.Id, order?.Number, sw.Elapsed.TotalMilliseconds.ToString("F3"));
                    }
                    catch (Exception e)
                    {
                        // An error leaves in place whatever fields were already set, and nothing
                        // is published for this call.
                        _logger.WithoutSentry().Error(e, "При получении контекста для заказа {Num}:{Id} произошла ошибка: {ErMsg}", order.Number, order.Id, e.Message);
                    }
                },
                order?.Number.ToString() ?? "null order");
        }

        /// <summary>
        /// Инициализация элементов контекста.
        /// </summary>
        private void InitializeOrder()
        {
            // Only fills a missing Order and never replaces one already present.
            if (GuestScreenContext.Order == null)
            {
                GuestScreenContext.Order = new Order
                {
                    Client = new Client(),
                    Loyalty = new LoyaltyData()
                };
            }
        }

        /// <summary>
        /// Получить размер скидки.
        /// </summary>
        private decimal GetDiscountAmount(IOrder order)
        {
            // Sums DiscountSum over the applied discounts; a null or empty list gives 0.
            return order.AppliedDiscounts?.Sum(x => x.DiscountSum) ?? 0;
        }

        /// <summary>
        /// Уведомить об изменении контекста плагина.
        /// </summary>
        public void NotifyChanged(bool force = false)
        {
            // The whole context is serialized on each call and compared with the last pushed JSON;
            // force pushes even when nothing changed. The snapshot moves only when a push happens.
            var currentContextJson = JsonConvert.SerializeObject(GuestScreenContext);
            if (currentContextJson != _lastContextJson || force)
            {
                _contextChanged.OnNext(GuestScreenContext);
                _lastContextJson = currentContextJson;
            }
        }

        /// <summary>
        /// Получить информацию о клиенте.
        /// </summary>
        /// <param name="order">IIKO заказ.</param>
        private Client GetClientInfo(IOrder order)
        {
            var client = GetClient(order);
            // With no linked or found client, Client stays null and the nameless greeting set
            // earlier in ChangeContext remains.
            if (client == null)
                return null;

            // Name and surname are joined with a space; if both are null the result is a single
            // space, which counts as blank and yields the nameless greeting.
            SetUiConstants(client.Name + " " + client.Surname);
            return new Client
            {
                Name = client.Name,
                Surname = client.Surname,
                CardNumber = client.CardNumber,
                PhoneNumber = client.Phones?.FirstOrDefault(x => x.IsMain)?.Value
            };
        }

        /// <summary>
        /// Получить клиента.
        /// </summary>
        private IClient GetClient(IOrder order)
        {
            // Only the first customer id is used; an empty list yields the default id, which is
            // treated as no client.
            var clientId = order.CustomerIds.FirstOrDefault();

            if (clientId == default)
                return null;

            return _operationService.TryGetClientById(clientId);
        }


        /// <summary>
        /// Получить блюда из заказа.
        /// </summary>
        private List<OrderItem> GetItemsFromOrder(IOrder order)
        {
            // Deleted items are skipped; a null Items list makes the whole result null instead of
            // an empty list.
            return order.Items?.Where(item => !item.Deleted)
                .Select(item =>
                {
                    try
                    {
                        switch (item)
                        {
                            case IOrderProductItem productItem:
                                {
                                    // Products listed in the loyalty ignored-product ids are left
                                    // off the guest screen.
                                    if (GuestScreenContext?.Order?.Loyalty?.IgnoredProductsIds?.Contains(productItem.Product.Id) == true)
                                        return null;

                                    // Amount is truncated to int, so 2.5 shows as 2; the modifiers
                                    // come from GetModifiers.
                                    return new OrderItem
                                    {
                                        ItemType = OrderItemType.Product,
                                        Primary = new ProductItem
                                        {
                                            Name = productItem.Product.Name,
                                            Price = productItem.Price,
                                            Quantity = (int)productItem.Amount,
                                        },
                                        Modifiers = GetModifiers(productItem.AssignedModifiers)
                                    };
                                }
                            // Service items always show quantity 1.
                            case IOrderServiceItem serviceItem:
                                return new OrderItem
                                {
                                    ItemType = OrderItemType.Service,
                                    Primary = new ProductItem
                                    {
                                        Name = serviceItem.Service.Name,
                                        Price = serviceItem.Price,
                                        Quantity = 1
                                    },
                                };
                            // Compound items show both halves with quantity 1; a missing component
                            // gives a null name and price 0, and the common modifiers sit on the
                            // item itself.
                            case IOrderCompoundItem compoundItem:
                                return new OrderItem
                                {
                                    ItemType = OrderItemType.Compound,
                                    Primary = new ProductItem
                                    {
                                        Name = compoundItem.PrimaryComponent?.Product?.Name,
                                        Price = compoundItem.PrimaryComponent?.Price ?? 0,
                                        Quantity = 1,
                                        Modifiers = GetModifiers(compoundItem.PrimaryComponent?.Modifiers),
                                    },
                                    Secondary = new ProductItem
                                    {
                                        Name = compoundItem.SecondaryComponent?.Product?.Name,
                                        Price = compoundItem.SecondaryComponent?.Price ?? 0,
                                        Quantity = 1,
                                        Modifiers = GetModifiers(compoundItem.SecondaryComponent?.Modifiers),
                                    },
                                    Modifiers = GetModifiers(compoundItem.CommonModifiers),
                                };
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing item is logged and dropped, and the rest of the list is still
                        // built.
                        _logger.Error(e, "Ошибка при обработке позиции {@Item}. Сообщение ошибки: {ErMsg}", item, e.Message);
                    }

                    // Reached for item types not matched above and after an error; these nulls are
                    // filtered out next.
                    return null;
                })
                .Where(x => x != null)
                .ToList();
        }

        /// <summary>
        /// Получить модификаторы.
        /// </summary>
        private List<ModifierItem> GetModifiers(IReadOnlyList<IOrderModifierItem> modifiers)
        {
            // Returns null, not an empty list, when there are no modifiers; if all of them are
            // deleted the result is an empty list.
            if (modifiers == null || modifiers.Count < 1)
                return null;

            // Modifier amounts are truncated to int, as product amounts are.
            return modifiers.Where(x => !x.Deleted)
                .Select(x => new ModifierItem
                {
                    Name = x.Product?.Name,
                    Price = x.Price,
                    Quantity = (int)x.Amount
                })
                .ToList();
        }

        public void Dispose()
        {
            // Ends both the screen-change subscription and any order subscription.
            _subscription?.Dispose();
            _orderSubscription?.Dispose();
        }
    }
}
