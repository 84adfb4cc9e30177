/*
 * Manages point-of-sale orders: it reports table status and held orders, starts or resumes orders,
 * and edits order lines. Each mutating method follows the same steps. It changes the in-memory
 * OrderAggregate, stamps UpdatedUtc with a round-trip "O" string, calls Recalculate to refresh
 * line and order totals, and then saves the whole aggregate. Recalculate reads the tax rate from
 * settings on every call. New orders take their number from a settings sequence and are reloaded
 * from the repository after insert.
 */
using ZallaNia.Data;
using ZallaNia.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZallaNia.Services;

public sealed class OrderService
{
    private readonly CatalogRepository _catalogRepository;
    private readonly OrderRepository _orderRepository;
    private readonly SettingsRepository _settingsRepository;

    public OrderService(CatalogRepository catalogRepository, OrderRepository orderRepository, SettingsRepository settingsRepository)
    {
        _catalogRepository = catalogRepository;
        _orderRepository = orderRepository;
        _settingsRepository = settingsRepository;
    }

    /// <summary>
    /// Tables with no active dine-in order get a null ActiveOrder; result is sorted by
    /// DisplayOrder, ties broken by table id.
    /// </summary>
    public List<TableStatusView> GetTableStatus()
    {
        var tables = _catalogRepository.GetTables();
        // Only dine-in orders with a table id are kept, so the non-null assertion on
        // RestaurantTableId is safe. When a table has several active orders, the one with the
        // greatest UpdatedUtc string wins. For UTC "O" strings, text order matches time order.
        var activeOrders = _orderRepository.GetActiveOrders()
            .Where(x => x.OrderType == OrderType.DineIn && x.RestaurantTableId.HasValue)
            .GroupBy(x => x.RestaurantTableId!.Value)
            .ToDictionary(x => x.Key, x => x.OrderByDescending(o => o.UpdatedUtc).First());

        return tables.Select(table => new TableStatusView
        {
            Table = table,
            ActiveOrder = activeOrders.TryGetValue(table.RestaurantTableId, out var order) ? order : null
        }).OrderBy(x => x.Table.DisplayOrder).ThenBy(x => x.Table.RestaurantTableId).ToList();
    }

    public List<HeldOrderView> GetHeldOrders()
    {
        // Newest held orders come first, with ties going to the lower id. A dine-in order is
        // labelled "Table " plus its table id, for example "Table 4". A counter order shows the
        // customer name, or "Counter" when the name is blank.
        return _orderRepository.GetActiveOrders()
            .Where(x => x.OrderStatus == OrderStatus.Held)
            .OrderByDescending(x => x.UpdatedUtc)
            .ThenBy(x => x.OrderId)
            .Select(x => new HeldOrderView
            {
                OrderId = x.OrderId,
                OrderNumber = x.OrderNumber,
                Label = x.OrderType == OrderType.DineIn
                    ? $"Table {x.RestaurantTableId}"
                    : string.IsNullOrWhiteSpace(x.CustomerName) ? "Counter" : x.CustomerName,
                Total = x.Total
            })
            .ToList();
    }

    public OrderAggregate GetOrder(long orderId)
    {
        return _orderRepository.GetOrderAggregate(orderId);
    }

    public OrderAggregate StartOrResumeTableOrder(long restaurantTableId)
    {
        // This takes the first matching active dine-in order in repository order. GetTableStatus
        // instead picks the most recently updated one.
        var existing = _orderRepository.GetActiveOrders()
            .FirstOrDefault(x => x.OrderType == OrderType.DineIn && x.RestaurantTableId == restaurantTableId);

        return existing != null
            ? _orderRepository.GetOrderAggregate(existing.OrderId)
            : CreateOrder(OrderType.DineIn, restaurantTableId, string.Empty);
    }

    public OrderAggregate StartCounterOrder(string? customerName)
    {
        // A null customer name is stored as an empty string.
        return CreateOrder(OrderType.Counter, null, customerName ?? string.Empty);
    }

    public void HoldOrder(OrderAggregate order)
    {
        // Recalculating before the save keeps the stored totals consistent with the lines.
        order.Order.OrderStatus = OrderStatus.Held;
        order.Order.UpdatedUtc = DateTime.UtcNow.ToString("O");
        Recalculate(order);
        _orderRepository.SaveOrderAggregate(order);
    }

    public void ReopenOrder(OrderAggregate order)
    {
        order.Order.OrderStatus = OrderStatus.Open;
        order.Order.UpdatedUtc = DateTime.UtcNow.ToString("O");
        Recalculate(order);
        _orderRepository.SaveOrderAggregate(order);
    }

    public void AddItem(OrderAggregate order, MenuItemDetail menuItemDetail, IReadOnlyCollection<ModifierSelection> modifiers, string note)
    {
        var menuItem = menuItemDetail.MenuItem;
        // Line sort order moves in steps of 10. An empty order starts at 10; otherwise the new
        // line gets the current maximum plus 10, so lines at 10 and 20 give 30.
        var sortOrder = order.Items.Count == 0 ? 10 : order.Items.Max(x => x.Item.SortOrder) + 10;
        // Quantity starts at 1. The line keeps its own name, price and tax flag taken from the
        // menu item at add time.
        var line = new OrderItemAggregate
        {
            Item = new OrderItem
            {
                MenuItemId = menuItem.MenuItemId,
                MenuItemName = menuItem.Name,
                BasePrice = menuItem.BasePrice,
                Quantity = 1,
                IsTaxable = menuItem.IsTaxable,
                Note = note ?? string.Empty,
                SortOrder = sortOrder
            }
        };

        if (modifiers != null)
        {
            var modifierSort = 10;
            // Modifiers are ordered by name and numbered 10, 20, 30 and so on. A null collection
            // adds none.
            foreach (var modifier in modifiers.OrderBy(x => x.ModifierName))
            {
                line.Modifiers.Add(new OrderItemModifier
                {
                    ModifierItemId = modifier.ModifierItemId,
                    ModifierName = modifier.ModifierName,
                    PriceAdjustment = modifier.PriceAdjustment,
                    SortOrder = modifierSort
                });

                modifierSort += 10;
            }
        }

        order.Items.Add(line);
        // Adding an item always sets the status to Open, so adding to a held order reopens it.
        order.Order.OrderStatus = OrderStatus.Open;
        order.Order.UpdatedUtc = DateTime.UtcNow.ToString("O");
        Recalculate(order);
        _orderRepository.SaveOrderAggregate(order);
    }

    public void UpdateQuantity(OrderAggregate order, int index, int newQuantity)
    {
        // An out-of-range index is ignored, and nothing is recalculated or saved.
        if (index < 0 || index >= order.Items.Count)
        {
            return;
        }

        // A quantity of zero or less removes the line, so every later line's index drops by one.
        if (newQuantity <= 0)
        {
            order.Items.RemoveAt(index);
        }
        else
        {
            order.Items[index].Item.Quantity = newQuantity;
        }

        order.Order.UpdatedUtc = DateTime.UtcNow.ToString("O");
        Recalculate(order);
        _orderRepository.SaveOrderAggregate(order);
    }

    public void UpdateNote(OrderAggregate order, int index, string note)
    {
        if (index < 0 || index >= order.Items.Count)
        {
            return;
        }

        order.Items[index].Item.Note = note ?? string.Empty;
        order.Order.UpdatedUtc = DateTime.UtcNow.ToString("O");
        Recalculate(order);
        _orderRepository.SaveOrderAggregate(order);
    }

    public void Recalculate(OrderAggregate order)
    {
        // The percent setting becomes a fraction, so 8.25 becomes 0.0825.
        var taxRate = _settingsRepository.GetAppSettings().TaxRatePercent / 100m;
        decimal subtotal = 0m;
        decimal taxTotal = 0m;

        foreach (var line in order.Items)
        {
            // Unit price is the base price plus the sum of the modifier adjustments. Subtotal and
            // tax are rounded to cents per line, away from zero, so order tax is a sum of rounded
            // line taxes. Example: 4.00 + 0.50 at quantity 3 gives 13.50, and tax of 1.11375
            // becomes 1.11, so the line total is 14.61.
            var unit = line.Item.BasePrice + line.Modifiers.Sum(x => x.PriceAdjustment);
            line.Item.LineSubtotal = decimal.Round(unit * line.Item.Quantity, 2, MidpointRounding.AwayFromZero);
            line.Item.LineTax = line.Item.IsTaxable ? decimal.Round(line.Item.LineSubtotal * taxRate, 2, MidpointRounding.AwayFromZero) : 0m;
            line.Item.LineTotal = line.Item.LineSubtotal + line.Item.LineTax;
            subtotal += line.Item.LineSubtotal;
            taxTotal += line.Item.LineTax;
        }

        // The order totals are overwritten each time. An order with no lines ends up at zero.
        order.Order.Subtotal = subtotal;
        order.Order.TaxAmount = taxTotal;
        order.Order.Total = subtotal + taxTotal;
    }

    private OrderAggregate CreateOrder(OrderType orderType, long? restaurantTableId, string customerName)
    {
        // The sequence number is padded to six digits, so 42 becomes "SNAP-000042". Numbers above
        // 999999 simply use more digits. ClosedUtc stays empty while the order is open.
        var orderNumber = _settingsRepository.GetNextOrderSequence();
        var now = DateTime.UtcNow.ToString("O");
        var order = new Order
        {
            OrderNumber = string.Format("SNAP-{0:000000}", orderNumber),
            OrderType = orderType,
            OrderStatus = OrderStatus.Open,
            RestaurantTableId = restaurantTableId,
            CustomerName = customerName,
            Subtotal = 0,
            TaxAmount = 0,
            Total = 0,
            CreatedUtc = now,
            UpdatedUtc = now,
            ClosedUtc = string.Empty
        };

        // InsertOrder returns the new id, and the caller receives the aggregate as loaded back
        // from the repository rather than this in-memory Order.
        order.OrderId = _orderRepository.InsertOrder(order);
        return _orderRepository.GetOrderAggregate(order.OrderId);
    }
}
