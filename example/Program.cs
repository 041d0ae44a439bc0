// A short host: registers what the host hands in, starts the payment module and says what happened.
using Microsoft.Extensions.DependencyInjection;
using PaymentHost;
using SeldeLia.DevKit.Payment;
using SeldeLia.DevKit.Payment.Services.Orders;

var services = new ServiceCollection();
services.AddPaymentHost(new HostOptions());
var hostServiceCount = services.Count;
services.AddPaymentModule();
var provider = services.BuildServiceProvider();
provider.UsePaymentModule();

Console.WriteLine(provider.GetService<IOrderService>() is null
    ? $"The payment module is not licensed: none of its services were registered ({services.Count - hostServiceCount} added)."
    : "The payment module started and its services were registered.");
