/*
 * Builds the service provider that every test uses and gives tests control over the billing
 * servers. Start points the host options at the shared MongoDB, Stripe and Zarinpal servers,
 * registers the module's services, builds the provider and then calls UsePaymentModule on it.
 * Billing changes stored gateway objects the way a paying customer would. ConfirmedOrders records
 * OrderConfirmed notifications for tests to inspect.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Text.Json.Nodes;
using PaymentHost;
using SeldeLia.DevKit.Application.Extensions;
using SeldeLia.DevKit.Contracts.IntegrationEvents;
using SeldeLia.DevKit.Domain.Entities;
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Infrastructure.Mapping;
using SeldeLia.DevKit.Payment.Infrastructure;

namespace SeldeLia.DevKit.Payment.Tests;

// The host's services on top of the stand-in servers, then the module registered behind its licence
// check: the same calls that AddPaymentModule makes after the check, in the same order. Each start
// gets a database of its own.
static class TestModule
{
    /// <summary>
    /// These are static, so one instance of each server serves every test.
    /// </summary>
    static readonly MongoServer Mongo = new();
    public static readonly StripeServer Stripe = new();
    public static readonly ZarinpalServer Zarinpal = new();

    public static IServiceProvider Start()
    {
        // A new database name on each start keeps tests from seeing each other's orders.
        var options = new HostOptions
        {
            MongoConnectionString = Mongo.ConnectionString, DatabaseName = "payment" + Guid.NewGuid().ToString("N"), ZarinpalAddress = new Uri(Zarinpal.BaseAddress)
        };
        options.Settings.Payment.Stripe.ApiBase = Stripe.BaseAddress;
        var services = new ServiceCollection().AddPaymentHost(options);
        services.AddSingleton<ConfirmedOrders>();
        // The handler registration resolves the same singleton, so notifications MediatR delivers
        // reach the instance a test can get from the provider.
        services.AddSingleton<INotificationHandler<OrderConfirmed>>(provider => provider.GetRequiredService<ConfirmedOrders>());

        services.RegisterHandlers(typeof(Startup));
        services.AddScoped<PaymentDbContext>();
        services.AddDomainServices();
        services.AddApplicationServices();
        services.AddInfrastructureServices();
        services.AddMappingProfileFromAssemblyContaining<MappingProfile>();
        services.RegisterBaseModule(typeof(Startup).Assembly);
        services.AddValidatorsFromAssembly(typeof(Startup).Assembly);

        var provider = services.BuildServiceProvider();
        provider.UsePaymentModule();
        return provider;
    }

    /// <summary>
    /// GetRequiredService throws for an unregistered type, so a missing registration fails the test
    /// at once instead of yielding null.
    /// </summary>
    public static T Get<T>(this IServiceProvider provider) where T : notnull => provider.GetRequiredService<T>();

    // Moves a stored order to another creation time, straight in the database.
    public static void SetCreationTime(this IServiceProvider provider, string orderId, DateTime creationTime)
    {
        var settings = provider.Get<MongoDbSettings>();
        // Opens its own client from the registered settings and reads the raw orders collection,
        // bypassing the module's services.
        var orders = new MongoClient(settings.ConnectionString).GetDatabase(settings.DatabaseName).GetCollection<BsonDocument>("CB_Orders");
        // Single throws if no order has this id.
        var order = orders.Find(new BsonDocument("_id", orderId)).Single();
        order["CreationTime"] = new DateStamp(creationTime).ToBsonDocument();
        // The whole document is written back with only CreationTime changed.
        orders.ReplaceOne(new BsonDocument("_id", orderId), order);
    }
}

// What only a test may do to the billing stand-ins: pay a session, give a customer a card.
static class Billing
{
    public static string PayStripeSession(string sessionId)
    {
        var session = TestModule.Stripe.Objects[sessionId];
        // Marks the checkout session paid and complete and attaches a new payment intent id, which
        // is returned so a test can compare it with the order's transaction id.
        session["payment_status"] = "paid";
        session["status"] = "complete";
        session["payment_intent"] = "pi_" + Guid.NewGuid().ToString("N");
        return (string)session["payment_intent"]!;
    }

    public static void GiveStripeCard(string customerId) =>
        TestModule.Stripe.Objects["pm_" + customerId] = new JsonObject { ["id"] = "pm_" + customerId, ["object"] = "payment_method", ["type"] = "card", ["customer"] = customerId };

    /// <summary>
    /// Sets the paid flag on the stored Zarinpal payment.
    /// </summary>
    public static void PayZarinpal(string authority) => TestModule.Zarinpal.Payments[authority]["paid"] = true;
}

sealed class ConfirmedOrders : INotificationHandler<OrderConfirmed>
{
    /// <summary>
    /// Holds the notifications in the order they were handled.
    /// </summary>
    public List<OrderConfirmed> Published { get; } = [];

    public Task Handle(OrderConfirmed notification, CancellationToken cancellationToken)
    {
        Published.Add(notification);
        return Task.CompletedTask;
    }
}
