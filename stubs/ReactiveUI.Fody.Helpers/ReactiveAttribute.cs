// Заглушка пакета ReactiveUI.Fody (не раздаётся): атрибут [Reactive].
// Его действие даёт ткач stubs/ReactiveUI.Fody во время сборки.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// Свойство, сеттер которого ткач заменяет на RaiseAndSetIfChanged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
