/*
 * Exposes auto-renewal payment processing through IPaymentAccessorService by forwarding to the
 * injected IPaymentOrchestrator and reducing its outcome to a bare success or failure.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Services.Payment;

namespace SeldeLia.DevKit.Payment.Infrastructure;

internal class PaymentAccessorService : IPaymentAccessorService
{
    private readonly IPaymentOrchestrator _paymentOrchestrator;

    public PaymentAccessorService(IPaymentOrchestrator paymentOrchestrator)
    {
        _paymentOrchestrator = paymentOrchestrator;
    }

    public async Task<Result> ProcessAutoRenewalPayment(string subscriptionId, Dictionary<string, string>? customOrderAttributes = null)
    {
        var result = await _paymentOrchestrator.ProcessAutoRenewalPayment(subscriptionId, customOrderAttributes);
        // Only IsSuccess survives; whatever else the orchestrator's result carries is dropped, and
        // success carries an empty string.
        return result.IsSuccess ? Result.Success("") : Result.Failure();
    }
}
