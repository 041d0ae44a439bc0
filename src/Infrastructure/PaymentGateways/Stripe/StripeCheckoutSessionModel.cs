/*
 * Internal Stripe-side pair of redirect URL and session id.
 */
namespace SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways.Stripe;

internal class StripeCheckoutSessionModel
{

    public string RedirectUrl { get; set; } = null!;
    public string SessionId { get; set; } = null!;
}
