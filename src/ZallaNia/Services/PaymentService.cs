/*
 * Completes payment for an order. It rejects null or empty orders, then checks whether licensing
 * or the trial permits completion. After that it marks the order Closed, saves it and records the
 * payment, then counts the order against the trial when unlicensed. Printing comes last. The
 * outcome is reported through ActivationResult with a message.
 */
using ZallaNia.Business;
using ZallaNia.Data;
using ZallaNia.Infrastructure.Licensing;
using ZallaNia.Infrastructure.Printing;
using ZallaNia.Models;
using System;

namespace ZallaNia.Services;

public sealed class PaymentService
{
    private readonly OrderRepository _orderRepository;
    private readonly SettingsRepository _settingsRepository;
    private readonly TrialService _trialService;
    private readonly LicensingService _licensingService;
    private readonly PosPrintingService _printingService;

    public PaymentService(OrderRepository orderRepository, SettingsRepository settingsRepository, TrialService trialService, LicensingService licensingService, PosPrintingService printingService)
    {
        _orderRepository = orderRepository;
        _settingsRepository = settingsRepository;
        _trialService = trialService;
        _licensingService = licensingService;
        _printingService = printingService;
    }

    public ActivationResult CompleteOrderPayment(OrderAggregate order, PaymentRequest request)
    {
        // A null order or one with no lines fails before any state is changed.
        if (order == null || order.Items.Count == 0)
        {
            return new ActivationResult { Success = false, Message = EdgeCaseMessages.NoItemsToPay };
        }

        var runtime = _licensingService.GetRuntimeState();
        // A licensed install always proceeds. An unlicensed one proceeds only if the trial allows
        // it, and otherwise returns the trial's status message.
        if (!runtime.IsLicensed && !runtime.TrialStatus.CanCompleteOrders)
        {
            return new ActivationResult { Success = false, Message = runtime.TrialStatus.StatusMessage };
        }

        var now = DateTime.UtcNow.ToString("O");
        order.Order.OrderStatus = OrderStatus.Closed;
        order.Order.ClosedUtc = now;
        order.Order.UpdatedUtc = now;
        // The order is saved as Closed before the payment row is inserted. The payment amount is
        // recorded exactly as requested.
        _orderRepository.SaveOrderAggregate(order);

        var payment = new Payment
        {
            OrderId = order.Order.OrderId,
            PaymentType = request.PaymentType,
            Amount = request.Amount,
            Reference = request.Reference,
            PaidUtc = now
        };

        _orderRepository.InsertPayment(payment);
        order.Payments.Add(payment);

        // Only unlicensed completions count toward trial usage.
        if (!runtime.IsLicensed)
        {
            _trialService.RegisterCompletedOrder();
        }

        var settings = _settingsRepository.GetAppSettings();
        // A kitchen ticket needs both the request flag and the AutoPrintKitchenTicket setting. A
        // receipt needs only the request flag, and the last argument is true when the install is
        // unlicensed.
        if (request.PrintKitchenTicket && settings.AutoPrintKitchenTicket)
        {
            _printingService.PrintKitchenTicket(order, settings);
        }

        if (request.PrintReceipt)
        {
            _printingService.PrintReceipt(order, settings, !runtime.IsLicensed);
        }

        return new ActivationResult { Success = true, Message = EdgeCaseMessages.PaymentCompleted };
    }
}
