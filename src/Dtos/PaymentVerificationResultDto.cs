/*
 * Carries a verified payment's identifiers; the Stripe check sets order, payment intent and
 * customer IDs.
 */
using SeldeLia.DevKit.Payment.Domain;

namespace SeldeLia.DevKit.Payment.Dtos;

public class PaymentVerificationResultDto
{
    public string? TransactionId { get; set; }
    public string? CustomerId { get; set; }
    public OrderType OrderType { get; set; }
    public string? OrderId { get; set; }
    public string? SubscriptionId { get; set; }
}
