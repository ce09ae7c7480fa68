/*
 * Tests the context service, which turns the screen shown on the front into a guest screen
 * context, and the SyncLastCallExecutor. Open resolves the service, subscribes to ContextChanged
 * and shows a screen. It waits for a context with order items and returns a getter for the latest
 * one, so later checks see updates. CreateOrder stores a client with two phones, plus an order
 * with two discounts and four items: a product with a modifier, a deleted product, a service and a
 * compound item. Loyalty data comes from an operation registered on the in-memory front.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Autofac;
using Newtonsoft.Json;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using GuestScreenContext = Plugin.App.Models.GuestScreen.GuestScreenContext;
using LoyaltyData = Plugin.App.Models.GuestScreen.LoyaltyData;
using Plugin.App.Services;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.InMemory;
using TerminalService.Sdk;
using TerminalService.Sdk.Interfaces;
using Xunit;

namespace Plugin.Tests;

public class ContextServiceTests
{
    /// <summary>
    /// A shared product, so the loyalty test can list this burger's Id among the ignored products.
    /// </summary>
    private readonly Product _burger = new() { Name = "Бургер" };

    [Fact]
    public void Order_screen_gives_context_with_items_discounts_client_and_greeting_and_sends_it_to_a_device()
    {
        using var host = new PluginHost();
        host.Configure(c => c.UiConstants.GreetingText = "Здравствуйте");
        var (service, context) = Open(host, new OrderEditScreen { Order = CreateOrder(host.Front) });

        // The deleted item is expected to be dropped, leaving three of the four items, in the
        // order product, service, compound.
        var items = context().Order.OrderItems;
        Assert.Equal(new[] { OrderItemType.Product, OrderItemType.Service, OrderItemType.Compound }, items.Select(i => i.ItemType).ToArray());
        Assert.Equal("Бургер", items[0].Primary.Name);
        Assert.Equal(2, items[0].Primary.Quantity);
        Assert.Equal("Сыр", items[0].Modifiers.Single().Name);
        Assert.Equal("Доставка", items[1].Primary.Name);
        Assert.Equal(new[] { "Половина A", "Половина B" }, new[] { items[2].Primary.Name, items[2].Secondary.Name });
        // 40 + 10 from the order's two applied discounts.
        Assert.Equal(50, context().Order.DiscountAmount);
        // The phone marked IsMain is expected, not the first in the list.
        Assert.Equal("+79110000000", context().Order.Client.PhoneNumber);
        // The greeting joins the configured text with the client's name and surname:
        // "Здравствуйте" + ", Иван Петров!".
        Assert.Equal("Здравствуйте, Иван Петров!", context().GreetingText);

        var device = Guid.NewGuid();
        // Expected to queue exactly one task on the stub client, of type gs_update_context, with
        // the context serialized in its payload.
        service.SendContext(device, "guest-app");
        var task = ((TerminalServiceClient)host.Container.Resolve<ITerminalService>()).Tasks.Single();
        Assert.Equal((device, "guest-app", "gs_update_context"), (task.TerminalId, task.ComponentKey, task.Type));
        Assert.Contains("Бургер", task.PayloadJson);
    }

    [Fact]
    public void Delivery_order_clears_the_context_and_closed_order_only_sets_its_status()
    {
        using var host = new PluginHost();
        var order = CreateOrder(host.Front);
        var (_, context) = Open(host, new OrderEditScreen { Order = order });

        // The same order is changed and pushed through ChangeOrder, which raises OrderChanged. For
        // a closed order only the status is expected to change, so the three earlier items stay
        // although Items is now empty.
        order.Status = OrderStatus.Closed;
        order.Items = new List<IOrderItem>();
        host.Front.ChangeOrder(order);
        PluginHost.WaitFor(() => context().Order.Status == OrderStatus.Closed);
        Assert.Equal(3, context().Order.OrderItems.Count);

        // An edit screen holding a DeliveryOrder is expected to clear the order and set
        // OrderOpened to false.
        host.Front.ShowScreen(new OrderEditScreen { Order = new DeliveryOrder() });
        PluginHost.WaitFor(() => context().Order == null);
        Assert.False(context().OrderOpened);
    }

    [Fact]
    public void Loyalty_ignored_products_are_left_out_and_excepted_discount_is_added_outside_the_pay_screen()
    {
        using var host = new PluginHost();
        host.Configure(c => c.LoyaltySettings.LoyaltyEnabled = true);
        // The loyalty plugin's answer: the burger is ignored and an excepted discount of 25 is
        // given.
        var answer = new LoyaltyData { IgnoredProductsIds = new List<Guid> { _burger.Id }, ExceptedDiscount = 25 };
        // Registered before Open, so the first context already carries this data. Disposing it at
        // the end of the test removes the operation from the front.
        using var loyaltyPlugin = host.Front.RegisterExternalOperation("GuestScreenLoyalty", "GetLoyaltyData",
            _ => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)));
        var order = CreateOrder(host.Front);
        var (_, context) = Open(host, new OrderEditScreen { Order = order });

        Assert.DoesNotContain(context().Order.OrderItems, i => i.Primary.Name == "Бургер");
        // 50 from the order discounts + 25 excepted = 75 on the edit screen.
        Assert.Equal(75, context().Order.DiscountAmount);

        host.Front.ShowScreen(new OrderPayScreen { Order = order });
        // On the pay screen the excepted discount is expected to be left out, giving 50 again.
        // CurrentIikoScreen is expected to hold the screen's type name.
        PluginHost.WaitFor(() => context().CurrentIikoScreen == nameof(OrderPayScreen) && context().Order.DiscountAmount == 50);
    }

    [Fact]
    public void Executor_runs_only_the_last_of_the_calls_that_came_while_it_was_busy()
    {
        var executor = new SyncLastCallExecutor(Serilog.Core.Logger.None, "test");
        var gate = new ManualResetEventSlim();
        var done = new ConcurrentQueue<string>();

        // The first action blocks on the gate, so the second and third calls arrive while the
        // executor is busy. Only the last of them, third, is expected to run afterwards.
        executor.Execute(() => { gate.Wait(); done.Enqueue("first"); }, "first");
        executor.Execute(() => done.Enqueue("second"), "second");
        executor.Execute(() => done.Enqueue("third"), "third");
        gate.Set();

        PluginHost.WaitFor(() => done.Count == 2);
        // The pause leaves time for any further run to show up before the exact sequence and count
        // are checked.
        Thread.Sleep(100);
        Assert.Equal(new[] { "first", "third" }, done);
    }

    private static (IContextService Service, Func<GuestScreenContext> Context) Open(PluginHost host, Resto.Front.Api.Data.Screens.IScreen screen)
    {
        var service = host.Container.Resolve<IContextService>();
        GuestScreenContext last = null;
        service.ContextChanged.Subscribe(c => last = c);
        host.Front.ShowScreen(screen);
        // The context is built asynchronously after ShowScreen, and an earlier publication may
        // lack the order, so the wait is for order items.
        PluginHost.WaitFor(() => last?.Order?.OrderItems != null);
        return (service, () => last);
    }

    private Order CreateOrder(InMemoryFront front)
    {
        var client = new Client
        {
            Name = "Иван",
            Surname = "Петров",
            Phones = new List<Resto.Front.Api.Data.Brd.IPhone>
            {
                new Phone { Value = "+79000000000" },
                new Phone { Value = "+79110000000", IsMain = true }
            }
        };
        // Stored on the front so the client can be found by the Id listed in CustomerIds.
        front.Clients[client.Id] = client;
        var order = new Order
        {
            Number = 7,
            CustomerIds = new List<Guid> { client.Id },
            AppliedDiscounts = new List<IDiscountItem> { new Discount { DiscountSum = 40 }, new Discount { DiscountSum = 10 } },
            Items = new List<IOrderItem>
            {
                new ProductItem
                {
                    // Amount 2 is expected to become Quantity 2 in the context item.
                    Product = _burger, Price = 300, Amount = 2,
                    AssignedModifiers = new List<IOrderModifierItem> { new ModifierItem { Product = new Product { Name = "Сыр" }, Price = 50 } }
                },
                new ProductItem { Product = new Product { Name = "Удалённое" }, Price = 100, Deleted = true },
                new ServiceItem { Service = new Product { Name = "Доставка" }, Price = 150 },
                new CompoundItem
                {
                    PrimaryComponent = new CompoundComponent { Product = new Product { Name = "Половина A" }, Price = 200 },
                    SecondaryComponent = new CompoundComponent { Product = new Product { Name = "Половина B" }, Price = 250 }
                }
            }
        };
        front.Orders[order.Id] = order;
        return order;
    }
}
