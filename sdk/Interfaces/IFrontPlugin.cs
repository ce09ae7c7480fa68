using System.Reactive.Disposables;
using Autofac;

namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Плагин, который запускает точка входа SDK.
/// </summary>
public interface IFrontPlugin
{
    /// <summary>
    /// Регистрации плагина; выполняются после регистраций SDK и имеют приоритет.
    /// </summary>
    void Configuration(ContainerBuilder builder);

    /// <summary>
    /// Запуск плагина после сборки контейнера.
    /// </summary>
    void Run(IContainer container, CompositeDisposable subscription);

    /// <summary>
    /// Остановка плагина перед освобождением контейнера.
    /// </summary>
    void Stop(IContainer container);
}
