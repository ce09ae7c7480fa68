using System;

namespace Plugin.Sdk.Attributes;

/// <summary>
/// Класс создаётся при запуске плагина, сразу после сборки контейнера.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class PrecreationAttribute : Attribute
{
}
