/*
 * Runs actions one at a time on a background thread, keeping at most one waiting action. An
 * Execute call while idle starts a new thread. Calls arriving while that thread is running
 * overwrite a single pending slot, so only the newest survives. After each action, the thread
 * checks the slot under the lock and either runs the pending action or clears the running flag and
 * exits.
 */
using System;
using System.Threading;
using Serilog;

namespace Plugin.App.Services;

/// <summary>
/// Вызывает действия синхронно.
/// Если во время вызова появляются другие, то выполнит после выполнения текущего.
/// Одновременно хранит не больше одного последнего отложенного действия.
/// </summary>
public class SyncLastCallExecutor
{
    private readonly ILogger _logger;
    private readonly string _executorName;

    /// <summary>
    /// These three fields are read and written only inside lock on _lock.
    /// </summary>
    private bool _isRunning;
    private Action _lastPendingCall;
    private string _lastPendingContext;

    private readonly object _lock = new();

    /// <param name="logger">Логгер для вывода информации по выполнению действий</param>
    /// <param name="executorName">Имя обработчика для вывода в логи</param>
    public SyncLastCallExecutor(ILogger logger, string executorName = "Executor")
    {
        _logger = logger;
        _executorName = executorName ?? "Executor";
    }

    /// <summary>Запускает действие или откладывает его на выполнение после текущего</summary>
    public void Execute(Action action, string context)
    {
        // Null actions are ignored without logging.
        if (action == null)
        {
            return;
        }

        context ??= string.Empty;

        _logger.Debug("[{Name}] Новый вызов: {Context}", _executorName, context);

        lock (_lock)
        {
            if (_isRunning)
            {
                // Overwrites any earlier pending action. For example, if A is running and B then C
                // arrive, B is dropped and C runs after A.
                _lastPendingCall = action;
                _lastPendingContext = context;
                _logger.Debug("[{Name}] Выполнение занято, сохранили как последний: {Context}", _executorName, context);
                return;
            }

            _isRunning = true;
        }

        // A thread is created once per busy period rather than per action, because pending actions
        // run in this same loop.
        new Thread(() =>
        {
            var currentAction = action;
            var currentContext = context;

            while (true)
            {
                _logger.Debug("[{Name}] Начало выполнения: {Context}", _executorName, currentContext);

                try
                {
                    currentAction();
                    _logger.Debug("[{Name}] Завершено выполнение: {Context}", _executorName, currentContext);
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop continues, so a failing action neither
                    // stops the pending one nor leaves _isRunning stuck.
                    _logger.Error(ex, "[{Name}] Ошибка при выполнении '{Context}': {Message}", _executorName, currentContext, ex.Message);
                }

                lock (_lock)
                {
                    if (_lastPendingCall == null)
                    {
                        // The flag is cleared in the same lock as the empty check. A concurrent
                        // Execute therefore either stores its action before this check or sees the
                        // executor idle and starts a new thread, so no action is lost.
                        _isRunning = false;
                        _logger.Debug("[{Name}] Отложенных вызовов нет — завершаем выполнение", _executorName);
                        break;
                    }

                    currentAction = _lastPendingCall;
                    currentContext = _lastPendingContext ?? string.Empty;

                    _lastPendingCall = null;
                    _lastPendingContext = null;

                    _logger.Debug("[{Name}] Переключаемся на отложенный вызов: {Context}", _executorName, currentContext);
                }
            }
        })
        {
            IsBackground = true
        }.Start();
    }
}
