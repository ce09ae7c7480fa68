// Заглушка iikoFront: фронт в памяти вместо настоящего хоста плагинов.
// Хранит заказы, клиентов, терминал, кнопки меню плагинов и внешние операции, печатает журнал плагина в консоль.
// Лицензионную проверку модуля iikoFront выполняет сам iikoFront: здесь она не воспроизводится.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public sealed class InMemoryFront : IOperationService, INotificationService, IIntegrationService, ILog, IViewManager, IReceiptPrinter
    {
        private readonly Subject<IScreen> _screenChanged = new();
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new();
        private readonly ConcurrentDictionary<string, Func<(byte[] request, string terminalGroupName, int terminalNumber, Guid accessToken), byte[]>> _operations = new();
        private readonly List<KeyValuePair<string, Action<(IViewManager vm, IReceiptPrinter printer)>>> _buttons = new();
        private readonly List<string> _log = new();
        private readonly string _configsDirectory;

        public InMemoryFront(string configsDirectory)
        {
            _configsDirectory = configsDirectory;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
            PluginContext.Log = this;
        }

        public ConcurrentDictionary<Guid, IOrder> Orders { get; } = new();

        public ConcurrentDictionary<Guid, IClient> Clients { get; } = new();

        public Terminal Terminal { get; } = new() { Name = "Терминал 1", Number = 1 };

        public TerminalsGroup TerminalsGroup { get; } = new() { Name = "Группа терминалов" };

        public Restaurant Restaurant { get; } = new() { Name = "Ресторан", CompanyName = "Компания", Address = "Адрес" };

        /// <summary>
        /// Права текущего пользователя.
        /// </summary>
        public HashSet<string> Permissions { get; } = new();

        public IReadOnlyList<string> Buttons
        {
            get { lock (_buttons) return _buttons.Select(b => b.Key).ToList(); }
        }

        public IReadOnlyList<string> LogLines
        {
            get { lock (_log) return _log.ToList(); }
        }

        public IObservable<IScreen> ScreenChanged => _screenChanged;

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;

        public void ShowScreen(IScreen screen) => _screenChanged.OnNext(screen);

        public void ChangeOrder(IOrder order)
        {
            Orders[order.Id] = order;
            _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));
        }

        /// <summary>
        /// Нажатие кнопки в меню плагинов кассиром.
        /// </summary>
        public void PressButton(string caption)
        {
            Action<(IViewManager vm, IReceiptPrinter printer)> callback;
            lock (_buttons)
                callback = _buttons.FirstOrDefault(b => b.Key == caption).Value
                           ?? throw new InvalidOperationException($"Кнопка «{caption}» не найдена");
            callback((this, this));
        }

        public IOrder TryGetOrderById(Guid orderId) => Orders.TryGetValue(orderId, out var order) ? order : null;

        public IClient TryGetClientById(Guid clientId) => Clients.TryGetValue(clientId, out var client) ? client : null;

        public ITerminal GetHostTerminal() => Terminal;

        public ITerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;

        public IRestaurant GetHostRestaurant() => Restaurant;

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            var button = new KeyValuePair<string, Action<(IViewManager vm, IReceiptPrinter printer)>>(caption, callback);
            lock (_buttons)
                _buttons.Add(button);
            Console.WriteLine($"[iikoFront] Добавлена кнопка в меню плагинов: {caption}");
            return Disposable.Create(() =>
            {
                lock (_buttons)
                    _buttons.Remove(button);
                Console.WriteLine($"[iikoFront] Удалена кнопка из меню плагинов: {caption}");
            });
        }

        public byte[] CallExternalOperation(int moduleId, string serviceName, string operationName, byte[] request)
        {
            if (!_operations.TryGetValue(serviceName + "/" + operationName, out var handler))
                throw new InvalidOperationException($"Внешняя операция {serviceName}/{operationName} модуля {moduleId} не зарегистрирована");

            return handler((request, TerminalsGroup.Name, Terminal.Number, Guid.NewGuid()));
        }

        public IDisposable RegisterExternalOperation(string serviceName, string operationName,
            Func<(byte[] request, string terminalGroupName, int terminalNumber, Guid accessToken), byte[]> handler)
        {
            var key = serviceName + "/" + operationName;
            if (!_operations.TryAdd(key, handler))
                throw new InvalidOperationException($"Внешняя операция {key} уже зарегистрирована");

            Console.WriteLine($"[iikoFront] Зарегистрирована внешняя операция {key}");
            return Disposable.Create(() =>
            {
                _operations.TryRemove(key, out _);
                Console.WriteLine($"[iikoFront] Снята внешняя операция {key}");
            });
        }

        public string GetConfigsDirectoryPath() => _configsDirectory;

        public bool CheckPermission(string permissionCode)
        {
            bool granted;
            lock (Permissions)
                granted = Permissions.Contains(permissionCode);
            Console.WriteLine($"[iikoFront] Проверка права {permissionCode}: {(granted ? "есть" : "нет")}");
            return granted;
        }

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            lock (_log)
                _log.Add(message);
            Console.WriteLine($"[plugin {level}] {message}");
        }
    }
}
