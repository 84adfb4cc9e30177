/*
 * Builds report data for a single business date from ReportsRepository. Item sales use that date
 * as both start and end of the range. The shift-close summary combines the daily, payment, tax and
 * top-item results.
 */
using ZallaNia.Data;
using ZallaNia.Models;
using System;
using System.Linq;

namespace ZallaNia.Services;

public sealed class ReportsService
{
    private readonly ReportsRepository _reportsRepository;

    public ReportsService(ReportsRepository reportsRepository)
    {
        _reportsRepository = reportsRepository;
    }

    public DailySalesSummaryRow GetDailySalesSummary(DateTime businessDate)
    {
        return _reportsRepository.GetDailySalesSummary(businessDate);
    }

    public ShiftCloseSummary GetShiftCloseSummary(DateTime businessDate)
    {
        return new ShiftCloseSummary
        {
            DailySales = _reportsRepository.GetDailySalesSummary(businessDate),
            Payments = _reportsRepository.GetPaymentSummary(businessDate),
            Tax = _reportsRepository.GetTaxSummary(businessDate),
            TopItems = _reportsRepository.GetItemSalesSummary(businessDate, businessDate).Take(10).ToList()
        };
    }

    public object GetReportData(string reportName, DateTime businessDate)
    {
        // Report names must match exactly, including case. Single-row summaries are wrapped in
        // one-element arrays so that every result is a sequence. An unknown or null name falls
        // back to the shift-close summary.
        switch (reportName)
        {
            case "Daily Sales":
                return new[] { _reportsRepository.GetDailySalesSummary(businessDate) };
            case "Item Sales":
                return _reportsRepository.GetItemSalesSummary(businessDate, businessDate);
            case "Payments":
                return _reportsRepository.GetPaymentSummary(businessDate);
            case "Tax":
                return new[] { _reportsRepository.GetTaxSummary(businessDate) };
            default:
                return new[] { GetShiftCloseSummary(businessDate) };
        }
    }
}
