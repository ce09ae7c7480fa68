// Заглушка API iikoFront (Resto.Front.Api.V8): только члены, которые вызывают плагин и SDK.
// Настоящий API поставляется с iikoFront и здесь недоступен.
using System;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// Плагин, который загружает iikoFront.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>
    /// Сервисы iikoFront, доступные плагину.
    /// </summary>
    public static class PluginContext
    {
        /// <summary>
        /// These properties stay null in this stub unless code in this assembly sets them; in
        /// iikoFront they are already set when the plugin's constructor runs.
        /// </summary>
        public static IOperationService Operations { get; internal set; }

        public static INotificationService Notifications { get; internal set; }

        public static IIntegrationService Integration { get; internal set; }

        public static ILog Log { get; internal set; }
    }

    public interface IOperationService
    {
        IOrder TryGetOrderById(Guid orderId);

        IClient TryGetClientById(Guid clientId);

        ITerminal GetHostTerminal();

        ITerminalsGroup GetHostTerminalsGroup();

        IRestaurant GetHostRestaurant();

        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);

        byte[] CallExternalOperation(int moduleId, string serviceName, string operationName, byte[] request);

        IDisposable RegisterExternalOperation(string serviceName, string operationName,
            Func<(byte[] request, string terminalGroupName, int terminalNumber, Guid accessToken), byte[]> handler);
    }

    public interface INotificationService
    {
        IObservable<IScreen> ScreenChanged { get; }

        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
    }

    public interface IIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    /// <summary>
    /// Журнал плагина в iikoFront.
    /// </summary>
    public interface ILog
    {
        void Info(string message);

        void Warn(string message);

        void Error(string message);
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public sealed class EntityChangedEventArgs<T> : EventArgs
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>
        /// Есть ли право у текущего пользователя или у того, кто введёт свой пин-код.
        /// </summary>
        bool CheckPermission(string permissionCode);
    }

    public interface IReceiptPrinter
    {
    }
}
