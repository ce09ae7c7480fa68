// Заглушка iikoFront: сущности фронта в памяти (заказы, позиции, клиенты, терминал, экраны).
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Screens;

namespace Resto.Front.Api.InMemory
{
    public class Product : IProduct
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public int Number { get; set; }

        public OrderStatus Status { get; set; }

        public IReadOnlyList<IOrderItem> Items { get; set; } = new List<IOrderItem>();

        public IReadOnlyList<IDiscountItem> AppliedDiscounts { get; set; } = new List<IDiscountItem>();

        public IReadOnlyList<Guid> CustomerIds { get; set; } = new List<Guid>();
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
    }

    public class Discount : IDiscountItem
    {
        public decimal DiscountSum { get; set; }
    }

    public class ProductItem : IOrderProductItem
    {
        public bool Deleted { get; set; }

        public IProduct Product { get; set; }

        public decimal Price { get; set; }

        public decimal Amount { get; set; } = 1;

        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public class ServiceItem : IOrderServiceItem
    {
        public bool Deleted { get; set; }

        public IProduct Service { get; set; }

        public decimal Price { get; set; }
    }

    public class CompoundItem : IOrderCompoundItem
    {
        public bool Deleted { get; set; }

        public IOrderCompoundItemComponent PrimaryComponent { get; set; }

        public IOrderCompoundItemComponent SecondaryComponent { get; set; }

        public IReadOnlyList<IOrderModifierItem> CommonModifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public class CompoundComponent : IOrderCompoundItemComponent
    {
        public IProduct Product { get; set; }

        public decimal Price { get; set; }

        public IReadOnlyList<IOrderModifierItem> Modifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public class ModifierItem : IOrderModifierItem
    {
        public bool Deleted { get; set; }

        public IProduct Product { get; set; }

        public decimal Price { get; set; }

        public decimal Amount { get; set; } = 1;
    }

    public class Client : IClient
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public string Surname { get; set; }

        public string CardNumber { get; set; }

        public IReadOnlyList<IPhone> Phones { get; set; } = new List<IPhone>();
    }

    public class Phone : IPhone
    {
        public string Value { get; set; }

        public bool IsMain { get; set; }
    }

    public class Terminal : ITerminal
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public int Number { get; set; }
    }

    public class TerminalsGroup : ITerminalsGroup
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }
    }

    public class Restaurant : IRestaurant
    {
        public string Name { get; set; }

        public string CompanyName { get; set; }

        public string Address { get; set; }
    }

    /// <summary>
    /// Экран редактирования заказа.
    /// </summary>
    public class OrderEditScreen : IScreenWithOrder
    {
        public IOrder Order { get; set; }
    }

    /// <summary>
    /// Экран оплаты заказа (плагин сравнивает имя класса).
    /// </summary>
    public class OrderPayScreen : IOrderPayScreen
    {
        public IOrder Order { get; set; }
    }
}
