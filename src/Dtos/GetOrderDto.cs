/*
 * Read model for one order. To the base entity fields it adds the ids of the user, subscription,
 * plan and discount, their display names and the user's email, the pricing snapshot, the gateway
 * transaction ids, the order type, payment status, gateway, price and attributes.
 */
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Payment.Domain;

namespace SeldeLia.DevKit.Payment.Dtos;

public class GetOrderDto : GetEntityDto
{
    /// <summary>
    /// Creates the three nested objects up front, so readers can access them without null checks.
    /// </summary>
    public GetOrderDto()
    {
        Attributes = new();
        TransactionDetails = new();
        PricingSnapshot = new();
    }

    public string UserId { get; set; }
    public string ReferenceId { get; set; }
    public string SubscriptionId { get; set; }
    public string PlanId { get; set; }
    public string DiscountId { get; set; }
    public string PlanSystemName { get; set; }
    public string PlanDisplayName { get; set; }
    public string DiscountName { get; set; }
    public string UserEmail { get; set; }
    public PricingSnapshotDto PricingSnapshot { get; set; }
    public PaymentTransactionDetailsDto TransactionDetails { get; set; }
    public OrderType OrderType { get; set; }
    public PaymentStatus PaymentStatus { get; set; }
    public PaymentGateway PaymentGateway { get; set; }
    public decimal Price { get; set; }
    public Dictionary<string, string> Attributes { get; set; }
}
