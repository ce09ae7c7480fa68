/*
 * Tests the loyalty service against operations on the in-memory front. An UpdateContext call from
 * the loyalty plugin is expected to publish the data on LoyaltyChanged when loyalty is enabled,
 * with the greeting and promotions taken from the UI constants. When loyalty is disabled, it is
 * expected to answer with the promotions and publish nothing. GetLoyaltyContext is expected to
 * call GetLoyaltyData with the order Id. Without that operation it falls back to the UI constants
 * and logs the failure. Start prepares the config, and Call unwraps the operation's JSON answer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autofac;
using Newtonsoft.Json;
using Plugin.App.Interfaces;
using Plugin.App.Models.GuestScreen;
using Plugin.App.Services;
using Xunit;

namespace Plugin.Tests;

public class LoyaltyServiceTests
{
    /// <summary>
    /// The one promotion that Start puts into the UI constants; the assertions look for its name.
    /// </summary>
    private static readonly Promotion Promotion = new() { Name = "Кофе в подарок" };

    [Fact]
    public void Update_context_from_the_loyalty_plugin_publishes_data_when_loyalty_is_on_and_answers_promotions_when_off()
    {
        using var host = Start(loyaltyEnabled: true);
        var service = host.Container.Resolve<ILoyaltyService>();
        LoyaltyData published = null;
        service.LoyaltyChanged.Subscribe(d => published = d);

        // When enabled, the answer is "OK". The published data keeps the plugin's points and takes
        // the greeting and promotions from the constants.
        Assert.Equal("OK", Call(host, new LoyaltyData { OrderPointsEarned = 12 }));
        Assert.Equal(12, published.OrderPointsEarned);
        Assert.Equal("Привет, гость", published.AnonymousGreetingText);
        Assert.Equal("Кофе в подарок", Assert.Single(published.Promotions).Name);

        published = null;
        host.Configure(c => c.LoyaltySettings.LoyaltyEnabled = false);
        // When disabled, the answer is expected to be LoyaltyData JSON holding the promotions, and
        // nothing is published.
        var answer = JsonConvert.DeserializeObject<LoyaltyData>(Call(host, new LoyaltyData()));
        Assert.Equal("Кофе в подарок", Assert.Single(answer.Promotions).Name);
        Assert.Null(published);
    }

    [Fact]
    public void Loyalty_context_comes_from_the_loyalty_plugin_and_without_it_holds_the_ui_constants()
    {
        using var host = Start(loyaltyEnabled: true);
        var service = host.Container.Resolve<ILoyaltyService>();
        var order = new Resto.Front.Api.InMemory.Order();

        // GetLoyaltyData is not registered yet, so the stub throws; the service is expected to
        // return the constants and log "не выполнена".
        var withoutPlugin = service.GetLoyaltyContext(order);
        Assert.Equal("Привет, гость", withoutPlugin.AnonymousGreetingText);
        Assert.Equal("Кофе в подарок", Assert.Single(withoutPlugin.Promotions).Name);
        Assert.True(host.LogContains("не выполнена"));

        Guid requested = default;
        using var loyaltyPlugin = host.Front.RegisterExternalOperation("GuestScreenLoyalty", "GetLoyaltyData", call =>
        {
            // The request body is the order Id, serialized as a JSON string.
            requested = JsonConvert.DeserializeObject<Guid>(Encoding.UTF8.GetString(call.request));
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new LoyaltyData
            {
                ClientPointsTotal = 300,
                Recomendations = new List<Recomendation> { new() { Name = "Десерт" } }
            }));
        });
        var fromPlugin = service.GetLoyaltyContext(order);
        Assert.Equal(order.Id, requested);
        Assert.Equal(300, fromPlugin.ClientPointsTotal);
        // When the plugin answers, its data is used and Promotions stays null, while the greeting
        // still comes from the constants.
        Assert.Null(fromPlugin.Promotions);
        Assert.Equal("Привет, гость", fromPlugin.AnonymousGreetingText);
    }

    /// <summary>
    /// Writes the loyalty flag and the UI constants before any test resolves the service.
    /// </summary>
    private static PluginHost Start(bool loyaltyEnabled)
    {
        var host = new PluginHost();
        host.Configure(c =>
        {
            c.LoyaltySettings.LoyaltyEnabled = loyaltyEnabled;
            c.UiConstants.AnonymousGreetingText = "Привет, гость";
            c.UiConstants.Promotions = new List<Promotion> { Promotion };
        });
        return host;
    }

    private static string Call(PluginHost host, LoyaltyData data)
    {
        var answer = host.Front.CallExternalOperation(GeneralConstantsService.PluginLicense, "GuestScreenLoyalty", "UpdateContext",
            Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data)));
        var json = Encoding.UTF8.GetString(answer);
        // An answer that is a JSON string literal, such as "\"OK\"", is unwrapped to OK; an
        // object's JSON is returned unchanged.
        return json.StartsWith("\"") ? JsonConvert.DeserializeObject<string>(json) : json;
    }
}
