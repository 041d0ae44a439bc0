/*
 * Gateway-neutral record of a completed charge: identifiers, amount, currency, status and creation
 * time, with string fields given null! initializers.
 */
using System;

namespace SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways;

public class ChargeResult
{
    public string ChargeId { get; set; } = null!;
    public long Amount { get; set; }
    public string Currency { get; set; } = null!;
    public string Status { get; set; } = null!;
    public string OrderId { get; set; } = null!;
    public DateTime Created { get; set; }
    public string TransactionId { get; set; } = null!;
}
