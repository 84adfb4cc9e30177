/*
 * Reads and writes restaurant orders in SQLite, with their line items, item modifiers and
 * payments. Every public method opens its own connection from the factory and disposes it before
 * returning, so calls share nothing but the injected factory. Order rows are written through
 * SetOrderParameters and read back through Map. The two agree on the column set, on storing null
 * text as an empty string and on storing an empty closed time as NULL. GetOrderAggregate assembles
 * an order with its items, modifiers and payments. SaveOrderAggregate writes one back by replacing
 * all of its items and modifiers in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using ZallaNia.Models;

namespace ZallaNia.Data
{
    public sealed class OrderRepository
    {
        /// <summary>
        /// The only state; each method asks it for a fresh open connection.
        /// </summary>
        private readonly DbConnectionFactory connectionFactory;

        public OrderRepository(DbConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Returns orders whose status is Open or Held, most recently opened first.
        /// </summary>
        public List<Order> GetActiveOrders()
        {
            var result = new List<Order>();
            using (var conn = connectionFactory.CreateOpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT order_id, order_number, order_type, order_status, restaurant_table_id, customer_name, order_note, subtotal, tax_amount, total, created_utc, updated_utc, closed_utc FROM orders WHERE order_status IN (@openStatus, @closedStatus) ORDER BY opened_utc DESC;";
                // Statuses are bound as their integer enum values, the same form
                // SetOrderParameters stores.
                cmd.Parameters.AddWithValue("@openStatus", (int)OrderStatus.Open);
                cmd.Parameters.AddWithValue("@closedStatus", (int)OrderStatus.Held);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Map reads by column position, so this SELECT list must keep the column
                        // order Map expects.
                        result.Add(Map(reader));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when no order has this id. Otherwise it runs four queries on one
        /// connection: the order, its items by sort_order then id, the modifiers for all items in
        /// one batch, then payments by paid_utc then payment_id.
        /// </summary>
        public OrderAggregate GetOrderAggregate(long orderId)
        {
            using (var conn = connectionFactory.CreateOpenConnection())
            {
                var aggregate = new OrderAggregate();

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT order_id, order_number, order_type, order_status, restaurant_table_id, customer_name, order_note, subtotal, tax_amount, total, created_utc, updated_utc, closed_utc FROM orders WHERE order_id = @orderId LIMIT 1;";
                    cmd.Parameters.AddWithValue("@orderId", orderId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        // No matching order row: return null before any child query runs.
                        if (!reader.Read())
                        {
                            return null;
                        }

                        aggregate.Order = Map(reader);
                    }
                }

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT order_item_id, order_id, menu_item_id, menu_item_name_snapshot, base_price_snapshot, quantity, is_taxable, note, sort_order, line_subtotal, line_tax, line_total FROM order_items WHERE order_id = @orderId ORDER BY sort_order, order_item_id;";
                    cmd.Parameters.AddWithValue("@orderId", orderId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each line's modifiers are attached later by the batch query, matched
                            // on order_item_id.
                            aggregate.Items.Add(new OrderItemAggregate
                            {
                                Item = new OrderItem
                                {
                                    OrderItemId = reader.GetInt64(0),
                                    OrderId = reader.GetInt64(1),
                                    MenuItemId = reader.GetInt64(2),
                                    MenuItemName = reader.GetString(3),
                                    BasePrice = reader.GetDecimal(4),
                                    Quantity = reader.GetInt32(5),
                                    IsTaxable = reader.GetInt32(6) == 1,
                                    Note = reader.GetString(7),
                                    SortOrder = reader.GetInt32(8),
                                    LineSubtotal = reader.GetDecimal(9),
                                    LineTax = reader.GetDecimal(10),
                                    LineTotal = reader.GetDecimal(11)
                                }
                            });
                        }
                    }
                }

                // Skipped when the order has no items, as there are then no modifiers to look up.
                if (aggregate.Items.Count > 0)
                {
                    var itemIds = aggregate.Items.Select(x => x.Item.OrderItemId).ToList();
                    using (var cmd = conn.CreateCommand())
                    {
                        var parameterNames = new List<string>();
                        // One named parameter per item id, and the IN list is built from those
                        // names rather than from values; three items give "@itemId0, @itemId1,
                        // @itemId2".
                        for (var i = 0; i < itemIds.Count; i++)
                        {
                            var parameterName = "@itemId" + i;
                            parameterNames.Add(parameterName);
                            cmd.Parameters.AddWithValue(parameterName, itemIds[i]);
                        }

                        // Rows are ordered by sort_order across all items; since each row is
                        // appended to its own item's list, every list ends up in sort_order order.
                        cmd.CommandText = "SELECT menu_item_modifier_id, order_item_id, modifier_item_id, modifier_name_snapshot, price_adjustment_snapshot, sort_order FROM order_item_modifiers WHERE order_item_id IN (" + string.Join(", ", parameterNames) + ") ORDER BY sort_order;";
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var orderItemId = reader.GetInt64(1);
                                var modifier = new OrderItemModifier
                                {
                                    OrderItemModifierId = reader.GetInt64(0),
                                    OrderItemId = orderItemId,
                                    ModifierItemId = reader.GetInt64(2),
                                    ModifierName = reader.GetString(3),
                                    PriceAdjustment = reader.GetDecimal(4),
                                    SortOrder = reader.GetInt32(5)
                                };
                                // First finds the owning line; every returned row carries one of
                                // the queried ids, so a match is present.
                                aggregate.Items.First(x => x.Item.OrderItemId == orderItemId).Modifiers.Add(modifier);
                            }
                        }
                    }
                }

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT payment_id, order_id, payment_type, amount, reference, paid_utc FROM payments WHERE order_id = @orderId ORDER BY paid_utc, payment_id;";
                    cmd.Parameters.AddWithValue("@orderId", orderId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // InsertPayment stores a null reference as an empty string, so the
                            // GetString reads here receive text.
                            aggregate.Payments.Add(new Payment
                            {
                                PaymentId = reader.GetInt64(0),
                                OrderId = reader.GetInt64(1),
                                PaymentType = (PaymentType)reader.GetInt32(2),
                                Amount = reader.GetDecimal(3),
                                Reference = reader.GetString(4),
                                PaidUtc = reader.GetString(5)
                            });
                        }
                    }
                }

                return aggregate;
            }
        }

        /// <summary>
        /// Inserts only the orders row and returns its new rowid. The order's own OrderId is not
        /// bound, and no items are written. last_insert_rowid runs in the same command on the same
        /// connection, so it reports this insert's id.
        /// </summary>
        public long InsertOrder(Order order)
        {
            using (var conn = connectionFactory.CreateOpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO orders (order_number, order_type, order_status, restaurant_table_id, customer_name, order_note, subtotal, tax_amount, total, created_utc, updated_utc, closed_utc) VALUES (@orderNumber, @orderType, @orderStatus, @tableId, @customerName, @orderNote, @subtotal, @taxAmount, @total, @createdUtc, @updatedUtc, @closedUtc); SELECT last_insert_rowid();";
                SetOrderParameters(cmd, order);
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Updates the order row and replaces all its items and modifiers inside one transaction.
        /// If any step throws, the transaction is disposed without Commit and rolled back, so the
        /// earlier rows remain. Items get new order_item_id values on each save, so item ids held
        /// from an earlier load no longer match stored rows. Payments are left as they are.
        /// </summary>
        public void SaveOrderAggregate(OrderAggregate aggregate)
        {
            using (var conn = connectionFactory.CreateOpenConnection())
            using (var tx = conn.BeginTransaction())
            {
                using (var cmd = conn.CreateCommand())
                {
                    // Each command is enlisted in tx explicitly so that all of the writes commit
                    // or roll back together.
                    cmd.Transaction = tx;
                    cmd.CommandText = "UPDATE orders SET order_number=@orderNumber, order_type=@orderType, order_status=@orderStatus, restaurant_table_id=@tableId, customer_name=@customerName, order_note=@orderNote, subtotal=@subtotal, tax_amount=@taxAmount, total=@total, created_utc=@createdUtc, updated_utc=@updatedUtc, closed_utc=@closedUtc WHERE order_id=@orderId;";
                    SetOrderParameters(cmd, aggregate.Order);
                    cmd.Parameters.AddWithValue("@orderId", aggregate.Order.OrderId);
                    cmd.ExecuteNonQuery();
                }

                using (var cmd = conn.CreateCommand())
                {
                    cmd.Transaction = tx;
                    // Modifiers are deleted first because they are found through order_items;
                    // deleting the items first would leave this subquery with nothing to match.
                    cmd.CommandText = "DELETE FROM order_item_modifiers WHERE order_item_id IN (SELECT order_item_id FROM order_items WHERE order_id = @orderId);";
                    cmd.Parameters.AddWithValue("@orderId", aggregate.Order.OrderId);
                    cmd.ExecuteNonQuery();
                }

                using (var cmd = conn.CreateCommand())
                {
                    cmd.Transaction = tx;
                    cmd.CommandText = "DELETE FROM order_items WHERE order_id = @orderId;";
                    cmd.Parameters.AddWithValue("@orderId", aggregate.Order.OrderId);
                    cmd.ExecuteNonQuery();
                }

                // Items are inserted in SortOrder then name order, and their SortOrder values are
                // written as given, unlike the modifier sort orders below.
                foreach (var line in aggregate.Items.OrderBy(x => x.Item.SortOrder).ThenBy(x => x.Item.MenuItemName))
                {
                    long orderItemId;
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.Transaction = tx;
                        cmd.CommandText = "INSERT INTO order_items (order_id, menu_item_id, menu_item_name_snapshot, base_price_snapshot, quantity, is_taxable, note, sort_order, line_subtotal, line_tax, line_total) VALUES (@orderId, @menuItemId, @name, @basePrice, @quantity, @isTaxable, @note, @sortOrder, @lineSubtotal, @lineTax, @lineTotal); SELECT last_insert_rowid();";
                        cmd.Parameters.AddWithValue("@orderId", aggregate.Order.OrderId);
                        cmd.Parameters.AddWithValue("@menuItemId", line.Item.MenuItemId);
                        cmd.Parameters.AddWithValue("@name", line.Item.MenuItemName);
                        cmd.Parameters.AddWithValue("@basePrice", line.Item.BasePrice);
                        cmd.Parameters.AddWithValue("@quantity", line.Item.Quantity);
                        cmd.Parameters.AddWithValue("@isTaxable", line.Item.IsTaxable ? 1 : 0);
                        cmd.Parameters.AddWithValue("@note", line.Item.Note ?? string.Empty);
                        cmd.Parameters.AddWithValue("@sortOrder", line.Item.SortOrder);
                        cmd.Parameters.AddWithValue("@lineSubtotal", line.Item.LineSubtotal);
                        cmd.Parameters.AddWithValue("@lineTax", line.Item.LineTax);
                        cmd.Parameters.AddWithValue("@lineTotal", line.Item.LineTotal);
                        // The new item id, needed as the foreign key for this line's modifiers.
                        orderItemId = Convert.ToInt64(cmd.ExecuteScalar());
                    }

                    // Modifier sort orders are renumbered 10, 20, 30 and so on in sorted order,
                    // whatever values they had. For example, modifiers B and A with SortOrder 5
                    // and C with SortOrder 1 are stored as C=10, A=20, B=30.
                    var modifierSort = 10;
                    foreach (var modifier in line.Modifiers.OrderBy(x => x.SortOrder).ThenBy(x => x.ModifierName))
                    {
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.Transaction = tx;
                            cmd.CommandText = "INSERT INTO order_item_modifiers (order_item_id, modifier_item_id, modifier_name_snapshot, price_adjustment_snapshot, sort_order) VALUES (@orderItemId, @modifierItemId, @modifierName, @priceAdjustment, @sortOrder);";
                            cmd.Parameters.AddWithValue("@orderItemId", orderItemId);
                            cmd.Parameters.AddWithValue("@modifierItemId", modifier.ModifierItemId);
                            cmd.Parameters.AddWithValue("@modifierName", modifier.ModifierName);
                            cmd.Parameters.AddWithValue("@priceAdjustment", modifier.PriceAdjustment);
                        cmd.Parameters.AddWithValue("@sortOrder", modifierSort);
                            cmd.ExecuteNonQuery();
                        }

                        modifierSort += 10;
                    }
                }

                // Nothing from this method is persisted until Commit.
                tx.Commit();
            }
        }

        /// <summary>
        /// Adds one payment row on its own connection, outside any transaction, and leaves the
        /// order's status and totals unchanged.
        /// </summary>
        public void InsertPayment(Payment payment)
        {
            using (var conn = connectionFactory.CreateOpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO payments (order_id, payment_type, amount, reference, paid_utc) VALUES (@orderId, @paymentType, @amount, @reference, @paidUtc);";
                cmd.Parameters.AddWithValue("@orderId", payment.OrderId);
                cmd.Parameters.AddWithValue("@paymentType", (int)payment.PaymentType);
                cmd.Parameters.AddWithValue("@amount", payment.Amount);
                cmd.Parameters.AddWithValue("@reference", payment.Reference ?? string.Empty);
                cmd.Parameters.AddWithValue("@paidUtc", payment.PaidUtc);
                cmd.ExecuteNonQuery();
            }
        }

        private static void SetOrderParameters(SQLiteCommand cmd, Order order)
        {
            cmd.Parameters.AddWithValue("@orderNumber", order.OrderNumber);
            cmd.Parameters.AddWithValue("@orderType", (int)order.OrderType);
            cmd.Parameters.AddWithValue("@orderStatus", (int)order.OrderStatus);
            // The object cast lets ?? choose DBNull.Value, so a null table id is written as NULL.
            cmd.Parameters.AddWithValue("@tableId", (object)order.RestaurantTableId ?? DBNull.Value);
            // Null text is stored as an empty string, so these two columns are always filled for
            // the GetString reads in Map; closed_utc below is the one text column that may be NULL.
            cmd.Parameters.AddWithValue("@customerName", order.CustomerName ?? string.Empty);
            cmd.Parameters.AddWithValue("@orderNote", order.OrderNote ?? string.Empty);
            cmd.Parameters.AddWithValue("@subtotal", order.Subtotal);
            cmd.Parameters.AddWithValue("@taxAmount", order.TaxAmount);
            cmd.Parameters.AddWithValue("@total", order.Total);
            cmd.Parameters.AddWithValue("@createdUtc", order.CreatedUtc);
            cmd.Parameters.AddWithValue("@updatedUtc", order.UpdatedUtc);
            // An empty or whitespace ClosedUtc becomes NULL, the reverse of Map turning NULL into
            // an empty string.
            cmd.Parameters.AddWithValue("@closedUtc", string.IsNullOrWhiteSpace(order.ClosedUtc) ? (object)DBNull.Value : order.ClosedUtc);
        }

        /// <summary>
        /// Reads columns by position in the order both order SELECTs list them, starting with
        /// order_id; adding or reordering a column in either query needs the same change here.
        /// </summary>
        private static Order Map(SQLiteDataReader reader)
        {
            return new Order
            {
                OrderId = reader.GetInt64(0),
                OrderNumber = reader.GetString(1),
                OrderType = (OrderType)reader.GetInt32(2),
                OrderStatus = (OrderStatus)reader.GetInt32(3),
                RestaurantTableId = reader.IsDBNull(4) ? (long?)null : reader.GetInt64(4),
                CustomerName = reader.GetString(5),
                OrderNote = reader.GetString(6),
                Subtotal = reader.GetDecimal(7),
                TaxAmount = reader.GetDecimal(8),
                Total = reader.GetDecimal(9),
                CreatedUtc = reader.GetString(10),
                UpdatedUtc = reader.GetString(11),
                ClosedUtc = reader.IsDBNull(12) ? string.Empty : reader.GetString(12)
            };
        }
    }
}
