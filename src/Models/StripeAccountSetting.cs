/*
 * Plain result models for Stripe: a finished renewal charge, and a checkout session's redirect URL
 * and ID.
 */
namespace SeldeLia.DevKit.Payment.Models;

internal class StripeChargeResult
{
    public string ChargeId { get; set; }
    /// <summary>
    /// Smallest currency unit as Stripe reports it, e.g. 12.34 with two decimal digits becomes
    /// 1234.
    /// </summary>
    public long Amount { get; set; }
    public string Currency { get; set; }
    public string Status { get; set; }
    public string OrderId { get; set; }
    public DateTime Created { get; set; }
    /// <summary>
    /// Holds the payment intent ID, unlike ChargeId.
    /// </summary>
    public string TransactionId { get; set; }
}

internal class StripeCheckoutSessionModel
{
    public string RedirectUrl { get; set; }
    public string SessionId { get; set; }
}
