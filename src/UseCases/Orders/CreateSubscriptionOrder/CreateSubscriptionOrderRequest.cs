/*
 * Carries the input for creating a subscription order as an immutable command. It has the same
 * shape as the product order request: the constructor copies each argument into a get-only
 * property. CreateSubscriptionOrderUseCase passes these properties in order to
 * Order.CreateSubscriptionOrder. Attributes mark the values a DataAnnotations validator must
 * require.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Payment.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.CreateSubscriptionOrder;

internal class CreateSubscriptionOrderRequest :
    BaseCommand
{
    public CreateSubscriptionOrderRequest(decimal price, string userId, string planId, string discountId, Dictionary<string, string> attributes, PaymentGateway paymentGateway, decimal? planOneTimePrice, decimal? planRecurringPrice, decimal? discountedOneTimePrice, decimal? discountedRecurringPrice)
    {
        Price = price;
        UserId = userId;
        PlanId = planId;
        DiscountId = discountId;
        Attributes = attributes;
        PaymentGateway = paymentGateway;
        PlanOneTimePrice = planOneTimePrice;
        PlanRecurringPrice = planRecurringPrice;
        DiscountedOneTimePrice = discountedOneTimePrice;
        DiscountedRecurringPrice = discountedRecurringPrice;
    }
    /// <summary>
    /// Price's display name comes from PaymentResource.Order_Price, and its Required message comes
    /// from CoreResource.Required.
    /// </summary>
    [Display(Name = nameof(PaymentResource.Order_Price), ResourceType = typeof(PaymentResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public decimal Price { get; }

    /// <summary>
    /// By default, Required rejects a null, empty or whitespace-only UserId or PlanId. For example,
    /// "" or "  " fails just as null does.
    /// </summary>
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string UserId { get; }
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string PlanId { get; }
    public string? DiscountId { get; }
    public Dictionary<string, string>? Attributes { get; }
    public PaymentGateway PaymentGateway { get; }
    /// <summary>
    /// A null plan or discounted price means no value was supplied, and it is forwarded to the
    /// domain factory as null.
    /// </summary>
    public decimal? PlanOneTimePrice { get; }
    public decimal? PlanRecurringPrice { get; }
    public decimal? DiscountedOneTimePrice { get; }
    public decimal? DiscountedRecurringPrice { get; }
}
