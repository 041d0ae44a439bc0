/*
 * Maps a PaymentGateway value to its gateway service by resolving the concrete Stripe or Zarinpal
 * class from the service provider on each call.
 */
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways.Stripe;
using SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways.Zarinpal;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways;

internal class PaymentGatewayFactory
{
    private readonly IServiceProvider _serviceProvider;

    public PaymentGatewayFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// GetRequiredService throws when the concrete type is not registered under its own type; any
    /// other enum value raises NotSupportedException naming it.
    /// </summary>
    public IPaymentGatewayService GetPaymentGatewayService(PaymentGateway gateway)
    {
        return gateway switch
        {
            PaymentGateway.Stripe => _serviceProvider.GetRequiredService<Stripe.StripeService>(),
            PaymentGateway.Zarinpal => _serviceProvider.GetRequiredService<ZarinpalService>(),
            _ => throw new NotSupportedException($"Payment gateway '{gateway}' is not supported.")
        };
    }
}
