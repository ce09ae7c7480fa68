using System;
using System.Threading;
using Serilog;

namespace Awesome.Worker.Base;

/// <summary>
/// Фоновый воркер: вызывает <see cref="Elapsed"/> с заданным периодом, не более одного выполнения одновременно.
/// </summary>
public abstract class BaseWorker : IDisposable
{
    private readonly string _name;
    private readonly TimeSpan _period;
    private readonly Timer _timer;
    private int _running;

    protected BaseWorker(string name, TimeSpan period, ILogger logger)
    {
        _name = name;
        _period = period;
        Logger = logger;
        _timer = new Timer(_ => OnTick());
    }

    protected ILogger Logger { get; }

    /// <summary>
    /// Запустить таймер воркера.
    /// </summary>
    public void Start()
    {
        _timer.Change(_period, _period);
        Logger.Information("Воркер {Name} запущен с периодом {Period}", _name, _period);
    }

    /// <summary>
    /// Работа воркера на каждом срабатывании таймера.
    /// </summary>
    public abstract void Elapsed();

    private void OnTick()
    {
        if (Interlocked.Exchange(ref _running, 1) == 1)
            return;

        try
        {
            Elapsed();
        }
        catch (Exception e)
        {
            Logger.Error(e, "Ошибка в воркере {Name}: {ErMsg}", _name, e.Message);
        }
        finally
        {
            Volatile.Write(ref _running, 0);
        }
    }

    public void Dispose()
    {
        _timer.Dispose();
    }
}
