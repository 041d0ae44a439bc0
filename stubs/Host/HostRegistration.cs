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
    public SettingsModel Settings { get; set; } = new();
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
        services.AddSingleton(new HttpClient());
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
