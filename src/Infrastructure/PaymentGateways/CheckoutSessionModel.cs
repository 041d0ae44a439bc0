/*
 * Gateway-neutral pair of the payer redirect URL and session id.
 */
namespace SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways;

public class CheckoutSessionModel
{

    public string RedirectUrl { get; set; } = null!;
    public string SessionId { get; set; } = null!;
}
