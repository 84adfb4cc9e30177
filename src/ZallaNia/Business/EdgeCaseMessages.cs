namespace ZallaNia.Business
{
    /// <summary>
    /// Messages that PaymentService returns to the screen for the outcomes of a payment attempt.
    /// </summary>
    public static class EdgeCaseMessages
    {
        public const string NoItemsToPay = "This order has no items to pay.";
        public const string PaymentCompleted = "Payment completed. The order is closed.";
    }
}
