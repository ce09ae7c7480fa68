// Заглушка сервиса терминалов производителя: клиент и локальная замена его сервера.
// Задачи не уходят на сервер, а записываются в память; идентификатор устройства хранится в папке конфигураций.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TerminalService.Sdk.Interfaces;

namespace TerminalService.Sdk.Interfaces
{
    public interface ITerminalService
    {
        Task CreateTaskAsync(Guid terminalId, string componentKey, string type, object payload);
    }

    public interface ITerminalServiceConfiguration
    {
        Guid DeviceGuid { get; }

        string ComponentKey { get; }
    }

    public interface IDeviceService
    {
        Guid TryGetDeviceGuid();
    }
}

namespace TerminalService.Sdk
{
    /// <summary>
    /// Записывает задачи для устройств, переданные сервису терминалов.
    /// </summary>
    public sealed class TerminalServiceClient : ITerminalService
    {
        public ConcurrentQueue<(Guid TerminalId, string ComponentKey, string Type, string PayloadJson)> Tasks { get; } = new();

        public Task CreateTaskAsync(Guid terminalId, string componentKey, string type, object payload)
        {
            Tasks.Enqueue((terminalId, componentKey, type, JsonConvert.SerializeObject(payload)));
            return Task.CompletedTask;
        }
    }

    public sealed class TerminalServiceConfiguration : ITerminalServiceConfiguration
    {
        public TerminalServiceConfiguration(Guid deviceGuid, string componentKey)
        {
            DeviceGuid = deviceGuid;
            ComponentKey = componentKey;
        }

        public Guid DeviceGuid { get; }

        public string ComponentKey { get; }
    }

    /// <summary>
    /// Идентификатор этого терминала: создаётся один раз и хранится в папке конфигураций.
    /// </summary>
    public sealed class DeviceService : IDeviceService
    {
        private readonly string _path;

        public DeviceService(string configsDirectory)
        {
            _path = Path.Combine(configsDirectory, "device_guid");
        }

        public Guid TryGetDeviceGuid()
        {
            lock (this)
            {
                if (File.Exists(_path) && Guid.TryParse(File.ReadAllText(_path), out var guid))
                    return guid;

                guid = Guid.NewGuid();
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, guid.ToString());
                return guid;
            }
        }
    }
}
