/*
 * Builds the loyalty data shown on the guest screen along two paths. In the pull path,
 * GetLoyaltyContext calls an external operation for a given order. In the push path, an external
 * operation registered in the constructor delivers new data, which is republished through
 * LoyaltyChanged. Both paths read the remote configuration first. When loyalty is disabled, they
 * return an empty LoyaltyData carrying only the configured promotions, and the push path publishes
 * nothing. When enabled, the configured anonymous texts and greeting are copied onto the data.
 * Dispose removes the registered operation.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Plugin.App.Interfaces;
using Plugin.App.Models.Config;
using Plugin.App.Models.GuestScreen;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Extensions.Operations;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Services;

/// <summary>
/// Сервис для работы с лояльностью
/// </summary>
public sealed class LoyaltyService : ILoyaltyService, IDisposable
{
    /// <summary>
    /// Registration handle for the UpdateContext operation, assigned by the constructor.
    /// </summary>
    private IDisposable _updateContextDisposable;
    /// <summary>
    /// A plain Subject, so subscribers receive only values pushed after they subscribe. Nothing is
    /// replayed.
    /// </summary>
    private readonly ISubject<LoyaltyData> _loyaltyChanged = new Subject<LoyaltyData>();
    private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
    private readonly IGeneralConstantsService _generalConstantsService;
    private readonly IOperationService _operationService;
    private readonly ILogger _logger;
    
    /// <summary>
    /// One service name serves both the outgoing GetLoyaltyData call and the incoming UpdateContext
    /// registration.
    /// </summary>
    private const string OperationServiceName = "GuestScreenLoyalty";
    private const string GetLoyaltyDataOperationName = "GetLoyaltyData";
    private const string UpdateContextOperationName = "UpdateContext";

    /// <inheritdoc />
    public IObservable<LoyaltyData> LoyaltyChanged => _loyaltyChanged.AsObservable();

    /// <summary>
    ///     Конструктор класса <see cref="LoyaltyService"/>
    /// </summary>
    /// <param name="configurationService">Удаленный сервис конфигурации</param>
    /// <param name="generalConstantsService">Сервис констант</param>    
    /// <param name="operationService">Сервис поддержки операций</param>    
    /// <param name="logger">Компонент, реализующий API ведения журнала</param>
    public LoyaltyService(
        RemoteConfigurationService<GuestScreenConfig> configurationService, 
        IGeneralConstantsService generalConstantsService, 
        IOperationService operationService, 
        ILogger logger)
    {
        _configurationService = configurationService;
        _generalConstantsService = generalConstantsService;
        _operationService = operationService;
        _logger = logger;
        // Registration runs after every field is assigned, so an incoming call can use the
        // configuration, logger and subject.
        RegisterUpdateLoyaltyOperation();
    }

    /// <inheritdoc />
    public LoyaltyData GetLoyaltyContext(IOrder order)
    {
        var configuration = _configurationService.Get();
        
        if (!CheckLoyaltyEnabled(out var noLoyaltyData, configuration))
        {
            return noLoyaltyData;
        }

        var loyaltyData = GetLoyaltyData(order);
        // A null result from the external call is replaced with a new instance by
        // SetLoyaltyConstants through the ref parameter.
        SetLoyaltyConstants(ref loyaltyData, configuration.UiConstants);

        return loyaltyData;
    }

    /// <summary>
    /// Only loyaltyData is read from the incoming tuple. The disabled case returns the empty
    /// LoyaltyData object; otherwise the data is published and the string "OK" is returned.
    /// </summary>
    private object UpdateLoyaltyContext(
        (LoyaltyData loyaltyData, string terminalGroupName, int terminalNumber, Guid accessToken) tuple)
    {
        var configuration = _configurationService.Get();
        
        if (!CheckLoyaltyEnabled(out var noLoyaltyData, configuration))
        {
            return noLoyaltyData;
        }
        
        // Passing the tuple field by ref means a null replaced inside SetLoyaltyConstants is the
        // instance that gets published.
        SetLoyaltyConstants(ref tuple.loyaltyData, configuration.UiConstants);
        
        // Subject.OnNext runs subscribers synchronously on the caller's thread before "OK" is
        // returned.
        _loyaltyChanged.OnNext(tuple.loyaltyData);
        return "OK";
    }

    private bool CheckLoyaltyEnabled(out LoyaltyData noLoyaltyData, GuestScreenConfig configuration)
    {
        // The empty instance is created even when loyalty is enabled, but callers use it only on
        // false.
        noLoyaltyData = new LoyaltyData();

        if (!configuration.LoyaltySettings.LoyaltyEnabled)
        {
            noLoyaltyData.Promotions = configuration.UiConstants.Promotions;
            return false;
        }

        return true;
    }
    
    private void SetLoyaltyConstants(ref LoyaltyData loyaltyData, UiConstants uiConstants)
    {
        loyaltyData ??= new LoyaltyData();
        loyaltyData.AnonymousGreetingText = uiConstants.AnonymousGreetingText;
        loyaltyData.AnonymousQrData = uiConstants.AnonymousQrData;
        loyaltyData.AnonymousLoyaltyText = uiConstants.AnonymousLoyaltyText;
        loyaltyData.ClientGreetingMessage = uiConstants.ClientGreetingMessage;
        // Configured promotions fill in only when both lists are null or empty. For example, data
        // with no recommendations and an empty promotions list gets the configured promotions.
        // Data with one recommendation keeps its empty promotions list.
        if ((loyaltyData.Recomendations == null || !loyaltyData.Recomendations.Any()) &&
            (loyaltyData.Promotions == null || !loyaltyData.Promotions.Any()))
        {
            loyaltyData.Promotions = uiConstants.Promotions;
        }
    }

    private LoyaltyData GetLoyaltyData(IOrder order)
    {
        return _operationService
            .CallExternalOperation<Guid, LoyaltyData>(_generalConstantsService.PluginLicenseModuleId, OperationServiceName, GetLoyaltyDataOperationName, order.Id, _logger);
    }

    
    private void RegisterUpdateLoyaltyOperation()
    {
        _updateContextDisposable = _operationService
            .RegisterExternalOperation<LoyaltyData, object>(OperationServiceName, UpdateContextOperationName,
                UpdateLoyaltyContext, _logger);
    }
    
    public void Dispose()
    {
        _updateContextDisposable?.Dispose();
    }
}
