// Stand-in for the host program's registrations: what the payment module expects its host to hand in.
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Models;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Infrastructure.Database;

namespace PaymentHost;

public sealed class HostOptions
{
    public string MongoConnectionString { get; set; } = "mongodb://127.0.0.1:27017";
    public string DatabaseName { get; set; } = "payment";
    public SettingsModel Settings { get; set; } = new()
    {
        Payment =
        {
            SuccessUrl = "payment/success", CancelUrl = "payment/cancel", Stripe = { SecretKey = "sk_test_stand_in" },
            Zarinpal = { MerchantId = "00000000-0000-0000-0000-000000000000", CurrencyToTomanRate = 100_000 }
        }
    };
    // Where Zarinpal's hosts are reached (the Zarinpal stand-in); unset: Zarinpal itself.
    public Uri? ZarinpalAddress { get; set; }
}

// Sends the requests for Zarinpal's hosts to the address the host names for them.
sealed class ZarinpalRouting(Uri? zarinpalAddress) : DelegatingHandler(new HttpClientHandler())
{
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (zarinpalAddress is not null && request.RequestUri!.Host.EndsWith("zarinpal.com"))
            request.RequestUri = new Uri(zarinpalAddress, request.RequestUri.PathAndQuery);
        return base.SendAsync(request, cancellationToken);
    }
}

public static class HostRegistration
{
    public static IServiceCollection AddPaymentHost(this IServiceCollection services, HostOptions options)
    {
        services.AddLogging();
        services.AddLocalization();
        services.AddSingleton<ISettingAccessorService>(new SettingAccessorService(options.Settings));
        services.AddSingleton(new ApplicationSettings { Default = { Url = "http://localhost" } });
        services.AddSingleton(new MongoDbSettings { ConnectionString = options.MongoConnectionString, DatabaseName = options.DatabaseName });
        services.AddSingleton(new HttpClient(new ZarinpalRouting(options.ZarinpalAddress)));
        services.AddSingleton<IEncryptionService, EncryptionService>();
        services.AddSingleton<ICulture, Culture>();
        AddBoth<ICurrentUser, CurrentUser>(services);
        AddBoth<IPlanAccessorService, PlanCatalog>(services);
        AddBoth<IUserAccessorService, UserDirectory>(services);
        AddBoth<IDiscountAccessorService, DiscountDirectory>(services);
        AddBoth<ISubscriptionAccessorService, SubscriptionStore>(services);
        return services;
    }

    // The host's own code reaches the in-memory store under its class, the module under its contract.
    static void AddBoth<TService, TImplementation>(IServiceCollection services) where TService : class where TImplementation : class, TService
    {
        services.AddSingleton<TImplementation>();
        services.AddSingleton<TService>(provider => provider.GetRequiredService<TImplementation>());
    }
}
