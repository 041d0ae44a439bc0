/*
 * Command with the details for marking a subscription order as paid: order id, subscription id,
 * transaction id and customer id.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Payment.Resources;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.SetSubscriptionOrderAsPaid;

internal class SetSubscriptionOrderAsPaidRequest : BaseCommand
{
    /// <summary>
    /// The constructor takes subscriptionId second, before transactionId, so positional callers
    /// must keep that order.
    /// </summary>
    public SetSubscriptionOrderAsPaidRequest(string orderId, string subscriptionId, string transactionId, string customerId)
    {
        OrderId = orderId;
        TransactionId = transactionId;
        SubscriptionId = subscriptionId;
        CustomerId = customerId;
    }

    [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
    public string OrderId { get; }

    [Display(Name = "Order_TransactionId",
             ResourceType = typeof(PaymentResource))]
    public string TransactionId { get; }

    [Display(Name = "Order_CustomerId",
             ResourceType = typeof(PaymentResource))]
    public string CustomerId { get; }

    /// <summary>
    /// Unlike the transaction and customer ids, SubscriptionId is required; its display name comes
    /// from the OrderType_Subscription resource entry.
    /// </summary>
    [Display(Name = "OrderType_Subscription",
    ResourceType = typeof(PaymentResource))]
    [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
    public string SubscriptionId { get; }
}
