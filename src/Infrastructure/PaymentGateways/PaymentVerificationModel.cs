/*
 * Gateway-neutral outcome of a verified payment, linking the gateway transaction to the customer,
 * order type, order and subscription.
 */
using SeldeLia.DevKit.Payment.Domain;

namespace SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways;

public class PaymentVerificationModel
{
    public string TransactionId { get; set; } = null!;
    public string CustomerId { get; set; } = null!;
    public OrderType OrderType { get; set; }
    public string OrderId { get; set; } = null!;
    public string SubscriptionId { get; set; } = null!;
}
