// Stand-in for the SeldeLia.DevKit.Contracts assembly: the settings, data shapes, events and service
// contracts shared between the payment module and its sibling modules (plans, subscriptions, users,
// discounts), whose implementations the host hands in.
using MediatR;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Models;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Contracts.Domain
{
    public enum PaymentGateway { None, Stripe, Zarinpal }

    public enum SortOrder { Ascending, Descending }
}

namespace SeldeLia.DevKit.Contracts.Models
{
    public class ApplicationSettings
    {
        public DefaultSettings Default { get; set; } = new();
    }

    public class DefaultSettings
    {
        public string Url { get; set; } = "";
    }

    public class SettingsModel
    {
        public PaymentSettings Payment { get; set; } = new();
    }

    public class PaymentSettings
    {
        public CurrencySettings Currency { get; set; } = new();
        public string SuccessUrl { get; set; } = "";
        public string CancelUrl { get; set; } = "";
        public StripeSettings Stripe { get; set; } = new();
        public ZarinpalSettings Zarinpal { get; set; } = new();
    }

    public class CurrencySettings
    {
        public string Code { get; set; } = "USD";
        public int DecimalDigits { get; set; } = 2;
    }

    public class StripeSettings
    {
        public string SecretKey { get; set; } = "";
        // Where Stripe's API is reached; unset: Stripe's own.
        public string? ApiBase { get; set; }
    }

    public class ZarinpalSettings
    {
        public string MerchantId { get; set; } = "";
        public bool Sandbox { get; set; }
        public decimal CurrencyToTomanRate { get; set; }
    }
}

namespace SeldeLia.DevKit.Contracts.Dtos
{
    public class GetEntityDto
    {
        public string Id { get; set; } = "";
    }

    public class SearchInputDto
    {
        public string? Term { get; set; }
        public int PageNumber { get; set; } = 1;
        public int RecordsPerPage { get; set; } = 10;
        public SortOrder SortOrder { get; set; } = SortOrder.Descending;
        public DateTime? FromDateTime { get; set; }
        public DateTime? ToDateTime { get; set; }
    }

    public class SearchOutputDto<T>
    {
        public long TotalRecords { get; set; }
        public List<T> Items { get; set; } = [];
    }

    public class GetPlanContractDto : GetEntityDto
    {
        public string SystemName { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public bool IsSubscriptionPlan { get; set; }
        public decimal FirstOrderPrice { get; set; }
        public decimal? OneTimePrice { get; set; }
        public decimal? RecurringPrice { get; set; }
        public decimal? DiscountedOneTimePrice { get; set; }
        public decimal? DiscountedRecurringPrice { get; set; }
        public decimal? EffectiveRecurringPrice { get; set; }
        public string? DiscountId { get; set; }
        public string BillingCycle { get; set; } = "";
        public int GracePeriodDays { get; set; }
        public Dictionary<string, string>? Attributes { get; set; }
    }

    public class GetSubscriptionContractDto : GetEntityDto
    {
        public string UserId { get; set; } = "";
        public string PlanId { get; set; } = "";
        public string PlanSystemName { get; set; } = "";
        public decimal? RenewalPrice { get; set; }
        public bool AutoRenewalIsAllowed { get; set; }
        public bool RenewalIsAllowed { get; set; }
        public string PaymentCustomerId { get; set; } = "";
    }
}

namespace SeldeLia.DevKit.Contracts.IntegrationEvents
{
    public record OrderConfirmed(string OrderId, string PlanId, string UserId, decimal Price, Dictionary<string, string> Attributes) : INotification;
}

namespace SeldeLia.DevKit.Contracts.Services
{
    public interface ISettingAccessorService
    {
        SettingsModel Settings { get; }
    }

    public interface IOrderAccessorService
    {
        Task<long> PaidOrdersCountByDiscountId(string discountId);
        Task<long> PaidOrdersCountByPlanId(string planId);
        Task<long> PaidOrdersCountBySubscriptionId(string subscriptionId);
        Task<long> PaidOrdersCountByUserId(string userId);
    }

    public interface IPaymentAccessorService
    {
        Task<Result> ProcessAutoRenewalPayment(string subscriptionId, Dictionary<string, string>? customOrderAttributes = null);
    }

    public interface IPlanAccessorService
    {
        Task<Result<GetPlanContractDto>> GetPlanById(string id, QueryOptions? options = null);
        Task<string?> GetPlanDisplayNameById(string id);
    }

    public interface ISubscriptionAccessorService
    {
        Task<bool> UserHasAnyActiveSubscription(string userId, string planId);
        Task<Result<GetSubscriptionContractDto>> GetSubscription(string id);
        Task<Result<CommandResult>> CreateSubscription(string userId, string planId, string billingCycle, decimal? recurringPrice,
            int gracePeriodDays, Dictionary<string, string>? attributes, string paymentCustomerId);
        Task<Result<CommandResult>> RenewSubscription(string id);
    }

    public interface IUserAccessorService
    {
        Task<string?> GetUserIdByEmailIfExists(string email);
        Task<Result<CommandResult>> RegisterUser(string name, string email, string password);
        Task<string> GetEmailByUserId(string id);
        Task<string?> GetEmailByUserIdIfExists(string id);
    }

    public interface IDiscountAccessorService
    {
        Task<string?> GetDiscountNameById(string id);
    }
}
