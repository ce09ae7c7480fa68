namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Обработчик событий iikoFront.
/// </summary>
public interface IEventsHandler
{
}
