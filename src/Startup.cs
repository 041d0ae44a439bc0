/*
 * Registers the payment module's services in the dependency-injection container and gives the host
 * a matching startup hook. AddPaymentModule runs a license check first. Only if that check passes
 * does it register request handlers, the database context, the domain, application and
 * infrastructure services, mapping profiles, base module services and FluentValidation validators
 * from this assembly. Every service registered here is scoped, so each request scope gets its own
 * instances.
 */
using SeldeLia.DevKit.Application.Extensions;
using SeldeLia.DevKit.Infrastructure.Services.LicenseValidator;
using SeldeLia.DevKit.Infrastructure.Mapping;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Infrastructure;
using SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways;
using SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways.Stripe;
using SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways.Zarinpal;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Payment.Services.Orders;
using SeldeLia.DevKit.Payment.Services.Payment;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;

namespace SeldeLia.DevKit.Payment;

public static class Startup
{
    public static void AddPaymentModule(this IServiceCollection services)
    {
        // When validation returns false the method returns before any registration, so none of the
        // module's services end up in the container.
        if (!LicenseValidatorService.ValidateLicense(services, LicenseType.SeldeLiaDevKit, nameof(Payment)))
            return;

        services.RegisterHandlers(typeof(Startup));

        AddMongoDbContext(services);
        AddDomainServices(services);
        AddApplicationServices(services);
        AddInfrastructureServices(services);

        services.AddMappingProfileFromAssemblyContaining<Payment.Infrastructure.MappingProfile>();
        services.RegisterBaseModule(typeof(Startup).Assembly);
        services.AddValidatorsFromAssembly(typeof(Startup).Assembly);
    }

    public static void UsePaymentModule(this IServiceProvider serviceProvider)
    {
        // Only rejects a null provider; nothing is resolved or started here.
        ArgumentNullException.ThrowIfNull(serviceProvider);
    }

    static void AddMongoDbContext(this IServiceCollection services)
    {
        services.AddScoped<PaymentDbContext>();
    }

    public static void AddDomainServices(this IServiceCollection services)
    {
        services.AddScoped<IOrderRepository, OrderRepository>();
        services.AddScoped<IOrderAccessorService, OrderAccessorService>();
        services.AddScoped<IPaymentAccessorService, PaymentAccessorService>();
    }

    public static void AddApplicationServices ( this IServiceCollection services )
    {
        services.AddScoped<IOrderService, OrderService>();
        // The same class backs two interfaces through two separate scoped registrations, so each
        // interface resolves its own instance within a scope.
        services.AddScoped<IInternalOrderService, OrderService>();
        services.AddScoped<IPaymentOrchestrator, PaymentOrchestrator>();
    }

    public static void AddInfrastructureServices(this IServiceCollection services)
    {
        services.AddScoped<Infrastructure.PaymentGateways.Stripe.StripeService>();
        services.AddScoped<ZarinpalService>();
        services.AddScoped<PaymentGatewayFactory>();
    }

}
