// Заглушка пакета ReactiveUI.WPF (не раздаётся): регистрации ReactiveUI для WPF.
// ReactiveUI загружает класс по имени "ReactiveUI.Wpf.Registrations, ReactiveUI.Wpf".
using System;
using System.ComponentModel;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;

namespace ReactiveUI.Wpf
{
    public class Registrations : IWantsToRegisterStuff
    {
        /// <summary>
        /// This stub registers only these two services and the main-thread scheduler, whereas the
        /// real ReactiveUI.WPF registrations also add others, such as platform operations and a
        /// boolean-to-visibility type converter.
        /// </summary>
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
            RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() => DispatcherScheduler.Current);
        }
    }

    /// <summary>
    /// Представление активно, пока элемент загружен (Loaded/Unloaded).
    /// </summary>
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (view is not FrameworkElement element)
                return Observable.Return(false);

            var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
            var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
            return loaded.Merge(unloaded).StartWith(element.IsLoaded).DistinctUntilChanged();
        }
    }

    /// <summary>
    /// Изменения свойств зависимости (например, IsChecked, Text) для WhenAny и Bind.
    /// </summary>
    public class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false) =>
            typeof(DependencyObject).IsAssignableFrom(type) && GetProperty(type, propertyName) != null ? 4 : 0;

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, Expression expression,
            string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var descriptor = DependencyPropertyDescriptor.FromProperty(GetProperty(sender.GetType(), propertyName), sender.GetType());
            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler handler = (_, _) =>
                    observer.OnNext(new ObservedChange<object, object>(sender, expression, descriptor.GetValue(sender)));
                descriptor.AddValueChanged(sender, handler);
                return Disposable.Create(() => descriptor.RemoveValueChanged(sender, handler));
            });
        }

        private static DependencyProperty GetProperty(Type type, string propertyName) =>
            type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                ?.GetValue(null) as DependencyProperty;
    }
}
