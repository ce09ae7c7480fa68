/*
 * Wraps the front's byte-array external operations in JSON. A request object is serialized to
 * UTF-8 JSON and sent, and the reply is deserialized to the expected type; registered handlers do
 * the reverse. A failed call is logged as a warning and returns default, while a handler failure
 * is logged as an error and rethrown.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Extensions.Operations;

/// <summary>
/// Внешние операции iikoFront (обмен между плагинами) в виде JSON.
/// </summary>
public static class OperationServiceExtensions
{
    /// <summary>
    /// Вызвать внешнюю операцию другого плагина; при ошибке пишет в журнал и возвращает default.
    /// </summary>
    public static TOut CallExternalOperation<TIn, TOut>(this IOperationService operationService, int moduleId,
        string serviceName, string operationName, TIn request, ILogger logger)
    {
        try
        {
            var response = operationService.CallExternalOperation(moduleId, serviceName, operationName, Serialize(request));
            // A reply holding the JSON literal null also yields default(TOut), the same as a
            // failure.
            return JsonConvert.DeserializeObject<TOut>(Encoding.UTF8.GetString(response));
        }
        catch (Exception e)
        {
            logger.Warning(e, "Внешняя операция {Service}/{Operation} не выполнена: {ErMsg}", serviceName, operationName, e.Message);
            return default;
        }
    }

    /// <summary>
    /// Зарегистрировать внешнюю операцию для других плагинов.
    /// </summary>
    public static IDisposable RegisterExternalOperation<TIn, TOut>(this IOperationService operationService,
        string serviceName, string operationName,
        Func<(TIn request, string terminalGroupName, int terminalNumber, Guid accessToken), TOut> handler, ILogger logger)
    {
        var registration = operationService.RegisterExternalOperation(serviceName, operationName, call =>
        {
            try
            {
                var request = JsonConvert.DeserializeObject<TIn>(Encoding.UTF8.GetString(call.request));
                return Serialize(handler((request, call.terminalGroupName, call.terminalNumber, call.accessToken)));
            }
            catch (Exception e)
            {
                logger.Error(e, "Ошибка внешней операции {Service}/{Operation}: {ErMsg}", serviceName, operationName, e.Message);
                // A bare throw keeps the original stack trace and still passes the exception to
                // the front after logging.
                throw;
            }
        });
        logger.Information("Зарегистрирована внешняя операция {Service}/{Operation}", serviceName, operationName);
        // The front's registration handle is returned as is, and disposing it is up to the caller.
        return registration;
    }

    private static byte[] Serialize<T>(T value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
}
