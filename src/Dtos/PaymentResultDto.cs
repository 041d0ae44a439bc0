/*
 * Outcome of starting a payment: the order id, an optional redirect URL, a subscription flag and
 * the state.
 */
namespace SeldeLia.DevKit.Payment.Dtos;

public class PaymentResultDto
{
    public string OrderId { get; set; }
    public string? RedirectUrl { get; set; }
    public bool IsSubscriptionOrder { get; set; }
    public PaymentState Status { get; set; }
}
