/*
 * Builds sales, item, payment and tax report figures directly from the orders, order_items and
 * payments tables by SQL aggregation. Each method opens its own connection. Each picks days by
 * comparing the first ten characters of created_utc with a date formatted yyyy-MM-dd. The daily,
 * item and tax reports count only orders with status Paid or Closed. The payment report joins
 * payments to orders by created day without a status filter.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ZallaNia.Models;

namespace ZallaNia.Data
{
    public sealed class ReportsRepository
    {
        private readonly DbConnectionFactory connectionFactory;

        public ReportsRepository(DbConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// An aggregate query without GROUP BY yields exactly one row, so a single Read is enough.
        /// On a day with no matching orders, COUNT gives 0 and COALESCE turns the null sums into 0.
        /// </summary>
        public DailySalesSummaryRow GetDailySalesSummary(DateTime businessDate)
        {
            using (var conn = connectionFactory.CreateOpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(1), COALESCE(SUM(total), 0), COALESCE(SUM(tax_amount), 0), COALESCE(SUM(subtotal), 0) FROM orders WHERE order_status IN (@open, @closed) AND substr(created_utc, 1, 10) = @businessDate;";
                cmd.Parameters.AddWithValue("@open", (int)OrderStatus.Paid);
                cmd.Parameters.AddWithValue("@closed", (int)OrderStatus.Closed);
                cmd.Parameters.AddWithValue("@businessDate", businessDate.ToString("yyyy-MM-dd"));

                using (var reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    // GrossSales is the sum of total, and NetSales the sum of subtotal.
                    return new DailySalesSummaryRow
                    {
                        BusinessDate = businessDate.ToString("yyyy-MM-dd"),
                        ClosedOrders = reader.GetInt32(0),
                        GrossSales = reader.GetDecimal(1),
                        TaxAmount = reader.GetDecimal(2),
                        NetSales = reader.GetDecimal(3)
                    };
                }
            }
        }

        /// <summary>
        /// Both ends are inclusive: yyyy-MM-dd text sorts in calendar order, so BETWEEN on text
        /// takes every day from startDate through endDate. Rows are grouped by the stored name
        /// snapshot, so lines are merged or split by name, not by menu item id.
        /// </summary>
        public List<ItemSalesSummaryRow> GetItemSalesSummary(DateTime startDate, DateTime endDate)
        {
            var result = new List<ItemSalesSummaryRow>();
            using (var conn = connectionFactory.CreateOpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT oi.menu_item_name_snapshot, SUM(oi.quantity), SUM(oi.line_subtotal) FROM order_items oi INNER JOIN orders o ON o.order_id = oi.order_id WHERE o.order_status IN (@open, @closed) AND substr(o.created_utc, 1, 10) BETWEEN @startDate AND @endDate GROUP BY oi.menu_item_name_snapshot ORDER BY SUM(oi.line_subtotal) DESC;";
                cmd.Parameters.AddWithValue("@open", (int)OrderStatus.Paid);
                cmd.Parameters.AddWithValue("@closed", (int)OrderStatus.Closed);
                cmd.Parameters.AddWithValue("@startDate", startDate.ToString("yyyy-MM-dd"));
                cmd.Parameters.AddWithValue("@endDate", endDate.ToString("yyyy-MM-dd"));

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(new ItemSalesSummaryRow
                        {
                            ItemName = reader.GetString(0),
                            Quantity = Convert.ToInt32(reader.GetValue(1)),
                            GrossSales = reader.GetDecimal(2)
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Days are chosen by the order's created_utc, not by paid_utc. There is one row per
        /// payment type present, ordered by its stored integer.
        /// </summary>
        public List<PaymentSummaryRow> GetPaymentSummary(DateTime businessDate)
        {
            var result = new List<PaymentSummaryRow>();
            using (var conn = connectionFactory.CreateOpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT p.payment_type, COUNT(1), COALESCE(SUM(p.amount), 0) FROM payments p INNER JOIN orders o ON o.order_id = p.order_id WHERE substr(o.created_utc, 1, 10) = @businessDate GROUP BY p.payment_type ORDER BY p.payment_type;";
                cmd.Parameters.AddWithValue("@businessDate", businessDate.ToString("yyyy-MM-dd"));

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(new PaymentSummaryRow
                        {
                            PaymentType = ((PaymentType)reader.GetInt32(0)).ToString(),
                            PaymentCount = reader.GetInt32(1),
                            Amount = reader.GetDecimal(2)
                        });
                    }
                }
            }

            return result;
        }

        public TaxSummaryRow GetTaxSummary(DateTime businessDate)
        {
            using (var conn = connectionFactory.CreateOpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                // Each order's whole subtotal counts as taxable if its tax_amount is above zero
                // and as non-taxable otherwise. For example, orders with subtotal 10 and tax 0.80
                // and with subtotal 5 and tax 0 give taxable 10, non-taxable 5 and tax 0.80.
                cmd.CommandText = "SELECT COALESCE(SUM(CASE WHEN tax_amount > 0 THEN subtotal ELSE 0 END), 0), COALESCE(SUM(CASE WHEN tax_amount <= 0 THEN subtotal ELSE 0 END), 0), COALESCE(SUM(tax_amount), 0) FROM orders WHERE order_status IN (@open, @closed) AND substr(created_utc, 1, 10) = @businessDate;";
                cmd.Parameters.AddWithValue("@open", (int)OrderStatus.Paid);
                cmd.Parameters.AddWithValue("@closed", (int)OrderStatus.Closed);
                cmd.Parameters.AddWithValue("@businessDate", businessDate.ToString("yyyy-MM-dd"));
                using (var reader = cmd.ExecuteReader())
                {
                    // Like the daily summary, this aggregate always returns exactly one row.
                    reader.Read();
                    return new TaxSummaryRow
                    {
                        TaxableSales = reader.GetDecimal(0),
                        NonTaxableSales = reader.GetDecimal(1),
                        TaxCollected = reader.GetDecimal(2)
                    };
                }
            }
        }
    }
}
