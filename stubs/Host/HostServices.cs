// Stand-ins for the host program and the sibling modules (plans, subscriptions, users, discounts) that
// hand the payment module its services: in memory, filled by whoever builds the host (the example, the
// tests). The sign-in service is not rebuilt: the current user is anonymous unless the host sets one.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Models;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Helpers;

namespace PaymentHost;

public sealed class PlanCatalog : IPlanAccessorService
{
    readonly ConcurrentDictionary<string, GetPlanContractDto> _plans = new();

    public GetPlanContractDto Add(GetPlanContractDto plan) => _plans[plan.Id] = plan;

    // Each caller gets its own copy, as it would from the plans module.
    public Task<Result<GetPlanContractDto>> GetPlanById(string id, QueryOptions? options = null) =>
        Task.FromResult(_plans.TryGetValue(id ?? "", out var plan)
            ? Result.Success(JsonSerializer.Deserialize<GetPlanContractDto>(JsonSerializer.Serialize(plan))!)
            : Result.Failure<GetPlanContractDto>($"Plan '{id}' was not found."));

    public Task<string?> GetPlanDisplayNameById(string id) => Task.FromResult(_plans.TryGetValue(id, out var plan) ? plan.DisplayName : null);
}

public sealed class UserDirectory : IUserAccessorService
{
    readonly ConcurrentDictionary<string, string> _emails = new();

    public string Add(string email)
    {
        var id = Guid.NewGuid().ToString("N");
        _emails[id] = email;
        return id;
    }

    public Task<string?> GetUserIdByEmailIfExists(string email) =>
        Task.FromResult(_emails.FirstOrDefault(user => string.Equals(user.Value, email, StringComparison.OrdinalIgnoreCase)).Key);

    public async Task<Result<CommandResult>> RegisterUser(string name, string email, string password) =>
        await GetUserIdByEmailIfExists(email) is null
            ? Result.Success(CommandResult.Create("", Add(email)))
            : Result.Failure<CommandResult>($"A user with the e-mail {email} already exists.");

    public Task<string> GetEmailByUserId(string id) => Task.FromResult(_emails[id]);

    public Task<string?> GetEmailByUserIdIfExists(string id) => Task.FromResult(_emails.GetValueOrDefault(id));
}

public sealed class DiscountDirectory : IDiscountAccessorService
{
    readonly ConcurrentDictionary<string, string> _names = new();

    public void Add(string id, string name) => _names[id] = name;

    public Task<string?> GetDiscountNameById(string id) => Task.FromResult(_names.GetValueOrDefault(id));
}

public sealed class HostSubscription : GetSubscriptionContractDto
{
    public string BillingCycle { get; set; } = "";
    public DateTime EndTime { get; set; }
    public Dictionary<string, string>? Attributes { get; set; }
}

public sealed class SubscriptionStore(PlanCatalog plans) : ISubscriptionAccessorService
{
    readonly ConcurrentDictionary<string, HostSubscription> _subscriptions = new();

    public HostSubscription this[string id] => _subscriptions[id];

    public Task<bool> UserHasAnyActiveSubscription(string userId, string planId) =>
        Task.FromResult(_subscriptions.Values.Any(s => s.UserId == userId && s.PlanId == planId && s.EndTime > DateTime.UtcNow));

    public Task<Result<GetSubscriptionContractDto>> GetSubscription(string id) =>
        Task.FromResult(_subscriptions.TryGetValue(id, out var subscription)
            ? Result.Success<GetSubscriptionContractDto>(subscription)
            : Result.Failure<GetSubscriptionContractDto>($"Subscription '{id}' was not found."));

    public async Task<Result<CommandResult>> CreateSubscription(string userId, string planId, string billingCycle, decimal? recurringPrice,
        int gracePeriodDays, Dictionary<string, string>? attributes, string paymentCustomerId)
    {
        var plan = await plans.GetPlanById(planId);
        var subscription = new HostSubscription
        {
            Id = Guid.NewGuid().ToString("N"), UserId = userId, PlanId = planId, PlanSystemName = plan.Value?.SystemName ?? "",
            RenewalPrice = recurringPrice, AutoRenewalIsAllowed = true, RenewalIsAllowed = true, PaymentCustomerId = paymentCustomerId,
            BillingCycle = billingCycle, Attributes = attributes
        };
        subscription.EndTime = NextEnd(subscription, DateTime.UtcNow);
        _subscriptions[subscription.Id] = subscription;
        return Result.Success(CommandResult.Create("", subscription.Id));
    }

    // Moves the subscription on by one billing cycle from its end, or from now once it has ended.
    public Task<Result<CommandResult>> RenewSubscription(string id)
    {
        if (!_subscriptions.TryGetValue(id, out var subscription))
            return Task.FromResult(Result.Failure<CommandResult>($"Subscription '{id}' was not found."));
        subscription.EndTime = NextEnd(subscription, subscription.EndTime > DateTime.UtcNow ? subscription.EndTime : DateTime.UtcNow);
        return Task.FromResult(Result.Success(CommandResult.Create("", id)));
    }

    static DateTime NextEnd(HostSubscription subscription, DateTime from) =>
        subscription.BillingCycle == "Yearly" ? from.AddYears(1) : from.AddMonths(1);
}

public sealed class CurrentUser : ICurrentUser
{
    string _userId = "", _email = "";

    public void SignIn(string userId, string email) => (_userId, _email) = (userId, email);

    public string GetUserId() => _userId;
    public string GetEmail() => _email;
    public bool IsAuthenticated() => _userId != "";
}

public sealed class Culture : ICulture
{
    public string? GetCurrentCultureName() => CultureInfo.CurrentUICulture.Name;
}

// The stand-in host keeps its secrets unencrypted, so decrypting hands the text back as it is.
public sealed class EncryptionService : IEncryptionService
{
    public string DecryptText(string text) => text;
}

public sealed class SettingAccessorService(SettingsModel settings) : ISettingAccessorService
{
    public SettingsModel Settings { get; } = settings;
}
