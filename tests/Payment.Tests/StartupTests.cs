using Microsoft.Extensions.DependencyInjection;
using PaymentHost;
using SeldeLia.DevKit.Payment.Services.Orders;

namespace SeldeLia.DevKit.Payment.Tests;

public class StartupTests
{
    [Fact]
    public void AddPaymentModule_registers_nothing_while_the_licence_is_refused()
    {
        var services = new ServiceCollection().AddPaymentHost(new HostOptions());
        var hostServiceCount = services.Count;

        services.AddPaymentModule();
        var provider = services.BuildServiceProvider();
        provider.UsePaymentModule();

        Assert.Equal(hostServiceCount, services.Count);
        Assert.Null(provider.GetService<IOrderService>());
    }
}
