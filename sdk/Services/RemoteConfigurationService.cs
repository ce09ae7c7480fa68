using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using LazyCache;
using Newtonsoft.Json;
using Plugin.Sdk.Models;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk.Services;

/// <summary>
/// Сервис конфигурации плагина: JSON-файл в папке конфигураций.
/// </summary>
public abstract class RemoteConfigurationService<T> where T : class
{
    private readonly Subject<T> _changed = new();
    private readonly GeneralTerminalInfo _generalTerminal;
    private readonly IAppCache _appCache;
    private readonly ILogger _logger;

    protected RemoteConfigurationService(ITerminalService terminalService, GeneralTerminalInfo generalTerminal,
        IAppCache appCache, ILogger logger)
    {
        _generalTerminal = generalTerminal;
        _appCache = appCache;
        _logger = logger;
    }

    /// <summary>
    /// Имя файла конфигурации.
    /// </summary>
    protected abstract string ConfigFileName { get; }

    /// <summary>
    /// Событие сохранения новой конфигурации.
    /// </summary>
    public IObservable<T> Changed => _changed.AsObservable();

    private string ConfigPath => Path.Combine(_generalTerminal.ConfigsDirectoryPath, ConfigFileName);

    /// <summary>
    /// Конфигурация по умолчанию.
    /// </summary>
    protected abstract T GetDefaultConfig();

    /// <summary>
    /// Текущая конфигурация (из кэша).
    /// </summary>
    public T Get() => _appCache.GetOrAdd(ConfigPath, Load);

    /// <summary>
    /// Прочитать конфигурацию из файла; если файла нет — конфигурация по умолчанию.
    /// </summary>
    public T Load()
    {
        if (!File.Exists(ConfigPath))
        {
            _logger.Information("Файл конфигурации {Path} не найден, используется конфигурация по умолчанию", ConfigPath);
            return GetDefaultConfig();
        }

        return JsonConvert.DeserializeObject<T>(File.ReadAllText(ConfigPath)) ?? GetDefaultConfig();
    }

    /// <summary>
    /// Сохранить конфигурацию в файл и оповестить подписчиков.
    /// </summary>
    public virtual void Save(T config)
    {
        Directory.CreateDirectory(_generalTerminal.ConfigsDirectoryPath);
        File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(config, Formatting.Indented));
        _appCache.Add(ConfigPath, config);
        _logger.Information("Конфигурация сохранена в {Path}", ConfigPath);
        _changed.OnNext(config);
    }
}
