// Заглушка API iikoFront: данные экранов, заказов, клиентов и организации (только читаемые плагином члены).
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen
    {
    }

    public interface IScreenWithOrder : IScreen
    {
        Orders.IOrder Order { get; }
    }

    public interface IOrderPayScreen : IScreenWithOrder
    {
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public interface IProduct
    {
        Guid Id { get; }

        string Name { get; }
    }

    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }

        OrderStatus Status { get; }

        IReadOnlyList<IOrderItem> Items { get; }

        IReadOnlyList<IDiscountItem> AppliedDiscounts { get; }

        IReadOnlyList<Guid> CustomerIds { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
    }

    public interface IDiscountItem
    {
        decimal DiscountSum { get; }
    }

    public interface IOrderItem
    {
        bool Deleted { get; }
    }

    public interface IOrderProductItem : IOrderItem
    {
        IProduct Product { get; }

        decimal Price { get; }

        decimal Amount { get; }

        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderItem
    {
        IProduct Service { get; }

        decimal Price { get; }
    }

    public interface IOrderCompoundItem : IOrderItem
    {
        IOrderCompoundItemComponent PrimaryComponent { get; }

        IOrderCompoundItemComponent SecondaryComponent { get; }

        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }

        decimal Price { get; }

        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderModifierItem
    {
        bool Deleted { get; }

        IProduct Product { get; }

        decimal Price { get; }

        decimal Amount { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IClient
    {
        string Name { get; }

        string Surname { get; }

        string CardNumber { get; }

        IReadOnlyList<IPhone> Phones { get; }
    }

    public interface IPhone
    {
        string Value { get; }

        bool IsMain { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminal
    {
        Guid Id { get; }

        string Name { get; }
    }

    public interface ITerminalsGroup
    {
        Guid Id { get; }

        string Name { get; }
    }

    public interface IRestaurant
    {
        string Name { get; }

        string CompanyName { get; }

        string Address { get; }
    }
}
