/*
 * Shows plugin windows, each on its own background STA thread that runs a WPF dispatcher until the
 * window closes. Open resolves the view model and its IViewFor view from the Autofac scope on that
 * window thread, while the calling thread waits on _opened until the window thread reports success
 * or an exception. _opened maps a view-model type to its live instance, so Single activates an
 * open window instead of creating another. ShowNotification and ShowDialog join the window thread
 * and block until it closes, whereas Show returns the view model at once.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Autofac;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Serilog;
using Screen = System.Windows.Forms.Screen;

namespace Plugin.Sdk.Wpf.Services;

/// <summary>
/// Окна плагина: каждое создаётся в своём STA-потоке, диспетчер которого завершается при закрытии окна.
/// </summary>
public sealed class DialogService : IDialogService
{
    /// <summary>
    /// Keyed by view-model type; it is also the lock and monitor that Open and the window threads
    /// use to hand over the created view model.
    /// </summary>
    private readonly Dictionary<Type, IRoutableViewModel> _opened = new();
    private readonly ILifetimeScope _scope;
    private readonly ILogger _logger;

    public DialogService(ILifetimeScope scope, ILogger logger)
    {
        _scope = scope;
        _logger = logger;
    }

    /// <inheritdoc />
    public void ShowNotification(string title, string message, string buttonText)
    {
        _logger.Information("Уведомление {Title:l}: {Message:l}", title, message);
        // Join blocks the caller until the notification window is closed and its thread exits.
        RunNotification(title, message, buttonText).Join();
    }

    /// <inheritdoc />
    public void ShowDialog<TViewModel>(ProcessAttachingType attachingType) where TViewModel : class, IRoutableViewModel
    {
        _logger.Information("Открытие окна {ViewModel:l}", typeof(TViewModel).Name);
        // Thread is null when Single reuses an open window, so the call then returns at once
        // instead of waiting for that window to close.
        Open<TViewModel>(attachingType, null).Thread?.Join();
    }

    /// <inheritdoc />
    public TViewModel Show<TViewModel>(ProcessAttachingType attachingType, Screen screen) where TViewModel : class, IRoutableViewModel
    {
        _logger.Information("Открытие окна {ViewModel:l}", typeof(TViewModel).Name);
        return Open<TViewModel>(attachingType, screen).ViewModel;
    }

    private static Thread RunNotification(string title, string message, string buttonText)
    {
        return RunWindow(window =>
        {
            var button = new Button { Content = buttonText, IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(20, 5, 20, 5) };
            button.Click += (_, _) => window.Close();
            window.Title = title;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.MaxWidth = 600;
            window.Content = new StackPanel
            {
                Margin = new Thickness(20),
                Children = { new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 20) }, button }
            };
            return true;
        });
    }

    private (TViewModel ViewModel, Thread Thread) Open<TViewModel>(ProcessAttachingType attachingType, Screen screen)
        where TViewModel : class, IRoutableViewModel
    {
        lock (_opened)
        {
            if (attachingType == ProcessAttachingType.Single && _opened.TryGetValue(typeof(TViewModel), out var opened))
            {
                var openedWindow = ((AppRouterScreen)opened.HostScreen).View;
                // The window belongs to another thread, so Activate is queued to that window's
                // dispatcher rather than called here.
                openedWindow.Dispatcher.BeginInvoke(new Action(() => openedWindow.Activate()));
                return ((TViewModel)opened, null);
            }

            TViewModel viewModel = null;
            Exception error = null;
            var thread = RunWindow(window =>
            {
                try
                {
                    // Команды и привязки окна выполняются в его диспетчере.
                    WindowScheduler.Current.Value = new DispatcherScheduler(window.Dispatcher);
                    // This setting is global: every window assigns the same WindowScheduler, which
                    // picks the dispatcher for each window through the AsyncLocal set just above.
                    RxApp.MainThreadScheduler = WindowScheduler.Instance;
                    // The new window's AppRouterScreen is supplied as the IScreen constructor
                    // argument of the view model.
                    viewModel = _scope.Resolve<TViewModel>(new TypedParameter(typeof(IScreen), new AppRouterScreen(window)));
                    var view = _scope.Resolve<IViewFor<TViewModel>>();
                    view.ViewModel = viewModel;
                    window.Content = view;
                    if (screen != null)
                        PlaceOver(window, screen);

                    window.Closed += (_, _) =>
                    {
                        lock (_opened)
                            _opened.Remove(typeof(TViewModel));
                    };
                    return true;
                }
                catch (Exception e)
                {
                    error = e;
                    return false;
                }
                finally
                {
                    // Runs on both success and failure: the view model is registered only on
                    // success, and the waiting caller is woken either way.
                    lock (_opened)
                    {
                        if (viewModel != null && error == null)
                            _opened[typeof(TViewModel)] = viewModel;
                        Monitor.PulseAll(_opened);
                    }
                }
            });

            // Monitor.Wait releases _opened so the window thread can take it in its finally block;
            // the loop re-checks because a pulse can also come from another window's setup.
            while (viewModel == null && error == null)
                Monitor.Wait(_opened);

            // The setup exception becomes InnerException; on failure no window was shown and its
            // thread has already returned.
            if (error != null)
                throw new InvalidOperationException($"Не удалось открыть окно {typeof(TViewModel).Name}", error);

            return (viewModel, thread);
        }
    }

    private static void PlaceOver(Window window, Screen screen)
    {
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        // Borderless, fixed-size window that covers the whole bounds of the given monitor.
        window.WindowStyle = WindowStyle.None;
        window.ResizeMode = ResizeMode.NoResize;
        window.Left = screen.Bounds.Left;
        window.Top = screen.Bounds.Top;
        window.Width = screen.Bounds.Width;
        window.Height = screen.Bounds.Height;
        // Maximized is applied only after Loaded, once Left and Top have placed the window on the
        // chosen monitor.
        window.Loaded += (_, _) => window.WindowState = WindowState.Maximized;
    }

    /// <summary>
    /// Создаёт окно в новом STA-потоке и крутит его диспетчер до закрытия окна.
    /// </summary>
    private static Thread RunWindow(Func<Window, bool> setup)
    {
        var thread = new Thread(() =>
        {
            var window = new Window { WindowStartupLocation = WindowStartupLocation.CenterScreen, Topmost = true };
            // Shutting the dispatcher down on close makes Dispatcher.Run return, which ends the
            // thread.
            window.Closed += (_, _) => window.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
            // A failed setup ends the thread without showing the window or running a dispatcher.
            if (!setup(window))
                return;

            window.Show();
            Dispatcher.Run();
        });
        thread.SetApartmentState(ApartmentState.STA);
        // A background thread, so an open window does not keep the process alive.
        thread.IsBackground = true;
        thread.Start();
        return thread;
    }

    /// <summary>
    /// RxApp.MainThreadScheduler для всех окон: диспетчер окна, в потоке которого началась работа
    /// (значение переходит в его задачи и продолжения), вне окон — текущий поток.
    /// </summary>
    private sealed class WindowScheduler : IScheduler
    {
        /// <summary>
        /// Set on each window thread in Open; threads where it was never set read null and fall
        /// back in Target.
        /// </summary>
        public static readonly AsyncLocal<IScheduler> Current = new();
        public static readonly WindowScheduler Instance = new();

        /// <summary>
        /// Read on every call, so the single Instance routes work to whichever dispatcher belongs
        /// to the caller's async context.
        /// </summary>
        private static IScheduler Target => Current.Value ?? CurrentThreadScheduler.Instance;

        public DateTimeOffset Now => Target.Now;

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) =>
            Target.Schedule(state, action);

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action) =>
            Target.Schedule(state, dueTime, action);

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) =>
            Target.Schedule(state, dueTime, action);
    }
}
