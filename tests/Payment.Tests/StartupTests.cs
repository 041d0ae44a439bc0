/*
 * Checks module startup both ways. With default host options, AddPaymentModule adds no
 * registrations and no order service resolves. The test module registers the module directly, and
 * there every service interface resolves, along with a gateway service for both Stripe and
 * Zarinpal.
 */
using Microsoft.Extensions.DependencyInjection;
using PaymentHost;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways;
using SeldeLia.DevKit.Payment.Services.Orders;
using SeldeLia.DevKit.Payment.Services.Payment;

namespace SeldeLia.DevKit.Payment.Tests;

public class StartupTests
{
    [Fact]
    public void AddPaymentModule_registers_nothing_while_the_licence_is_refused()
    {
        var services = new ServiceCollection().AddPaymentHost(new HostOptions());
        // Counted before the module call, so any registration it made would show in the
        // comparison.
        var hostServiceCount = services.Count;

        services.AddPaymentModule();
        var provider = services.BuildServiceProvider();
        // UsePaymentModule must also run without error on a provider that lacks the module's
        // services.
        provider.UsePaymentModule();

        Assert.Equal(hostServiceCount, services.Count);
        Assert.Null(provider.GetService<IOrderService>());
    }

    [Fact]
    public void Behind_the_licence_check_every_service_of_the_module_resolves()
    {
        var module = TestModule.Start();

        Assert.NotNull(module.Get<IOrderService>());
        Assert.NotNull(module.Get<IInternalOrderService>());
        Assert.NotNull(module.Get<IOrderAccessorService>());
        Assert.NotNull(module.Get<IPaymentAccessorService>());
        Assert.NotNull(module.Get<IPaymentOrchestrator>());
        Assert.NotNull(module.Get<PaymentGatewayFactory>().GetPaymentGatewayService(PaymentGateway.Stripe));
        Assert.NotNull(module.Get<PaymentGatewayFactory>().GetPaymentGatewayService(PaymentGateway.Zarinpal));
    }
}
