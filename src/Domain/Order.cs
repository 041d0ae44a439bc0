/*
 * Models a payment order as an aggregate. Three factory methods choose the order type and pricing
 * snapshot, then call one private constructor, which validates the data and queues a creation
 * event. Later calls move the order through checkout and payment: SetSessionId and VerifySessionId
 * update the transaction details, the paid methods record the transaction and set Paid, and
 * SetOrderAsRefunded sets Refunded. Every state change adds a domain event and tracks a change
 * with the event's name, and the order type decides which event class is used.
 */
using System;
using System.Collections.Generic;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Domain.Entities;

namespace SeldeLia.DevKit.Payment.Domain;

public sealed class Order : AggregateRoot
{
    private Order(decimal price, string userId, string subscriptionId, string planId, string discountId, OrderType orderType, PaymentGateway paymentGateway,
        Dictionary<string, string> attributes, PricingSnapshot pricingSnapshot)
    {
        // Takes the first 10 of the 32 hex digits that a GUID gives in "N" format and uppercases
        // them, so the reference is a 10-character code made only of 0-9 and A-F.
        ReferenceId = Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();
        UserId = userId;
        SubscriptionId = subscriptionId;
        PlanId = planId;
        DiscountId = discountId;
        OrderType = orderType;
        PaymentGateway = paymentGateway;
        Price = price;
        // A null attributes map becomes an empty one, so the paid events always receive a
        // dictionary.
        Attributes = attributes ?? new Dictionary<string, string>();
        PricingSnapshot = pricingSnapshot;
        PaymentStatus = PaymentStatus.Unpaid;
        // Session, transaction and customer ids start in their default state and are filled in by
        // the later checkout and payment calls.
        TransactionDetails = PaymentTransactionDetails.CreateDefault();

        // Validation runs before the creation event is queued, so an order that breaks a policy
        // throws and gets no event.
        CheckPolicies();
        AddOrderCreatedDomainEventAndTrackChanges();
    }

    public string ReferenceId { get; private set; }
    public string UserId { get; private set; }
    public string SubscriptionId { get; private set; }
    public string PlanId { get; private set; }
    public string DiscountId { get; private set; }
    public PricingSnapshot PricingSnapshot { get; private set; }
    public PaymentTransactionDetails TransactionDetails { get; private set; }
    public OrderType OrderType { get; private set; }
    public PaymentStatus PaymentStatus { get; private set; }
    public PaymentGateway PaymentGateway { get; private set; }
    public decimal Price { get; private set; }

    public Dictionary<string, string> Attributes { get; private set; }

    public static Order CreateSubscriptionOrder(decimal price, string userId, string planId, string discountId, Dictionary<string, string> attributes,
        PaymentGateway paymentGateway, decimal? planOneTimePrice, decimal? planRecurringPrice, decimal? discountedOneTimePrice, decimal? discountedRecurringPrice) =>
            new Order(price, userId, "", planId, discountId, OrderType.Subscription, paymentGateway, attributes,
                PricingSnapshot.Create(planOneTimePrice, planRecurringPrice, discountedOneTimePrice, discountedRecurringPrice));

    public static Order CreateSubscriptionRenewalOrder(decimal price, string userId, string subscriptionId, string planId,
        PaymentGateway paymentGateway, Dictionary<string, string> attributes) =>
            new Order(price, userId, subscriptionId, planId, "", OrderType.SubscriptionRenewal, paymentGateway, attributes, PricingSnapshot.CreateDefault());

    public static Order CreateProductOrder(decimal price, string userId, string planId, string discountId, Dictionary<string, string> attributes,
        PaymentGateway paymentGateway, decimal? planOneTimePrice, decimal? planRecurringPrice, decimal? discountedOneTimePrice, decimal? discountedRecurringPrice) =>
            new Order(price, userId, "", planId, discountId, OrderType.Product, paymentGateway, attributes,
                PricingSnapshot.Create(planOneTimePrice, planRecurringPrice, discountedOneTimePrice, discountedRecurringPrice));

    public void SetSessionId(string sessionId)
    {
        TransactionDetails.SetSessionId(sessionId);
        // The event reads the session id back from TransactionDetails, so it reports the value as
        // that object stored it.
        AddDomainEvent(new OrderSessionIdSet(Id, TransactionDetails.SessionId));
        TrackChange(nameof(OrderSessionIdSet));
    }

    public void VerifySessionId()
    {
        TransactionDetails.VerifySessionId();
        AddDomainEvent(new OrderSessionIdVerified(Id, TransactionDetails.SessionId));
        TrackChange(nameof(OrderSessionIdVerified));
    }

    public void SetSubscriptionOrderAsPaid(string subscriptionId, string transactionId, string customerId)
    {
        // Set before SetOrderAsPaid so that the SubscriptionOrderPaid event raised there carries
        // the new subscription id.
        SubscriptionId = subscriptionId;
        SetOrderAsPaid(transactionId, customerId);
    }

    public void SetProductOrderAsPaid(string transactionId, string customerId) => SetOrderAsPaid(transactionId, customerId);

    public void SetOrderAsRefunded()
    {
        // A zero-price order cannot be refunded, and the check throws before the status changes,
        // so no refund event is added.
        if (Price == decimal.Zero) throw OrderExceptions.CanNotRefundFreeOrders();

        PaymentStatus = PaymentStatus.Refunded;
        // The refund event is ProductOrderRefunded whatever the order type.
        AddDomainEvent(new ProductOrderRefunded(Id, PlanId, UserId, Price));
        TrackChange(nameof(ProductOrderRefunded));
    }

    private void SetOrderAsPaid(string transactionId, string customerId)
    {
        // Zero-price orders skip recording transaction and customer ids but still become Paid and
        // raise the paid event. For example, with Price 0, TransactionDetails stays at its
        // defaults.
        if (Price > decimal.Zero)
        {
            TransactionDetails.SetTransactionId(transactionId);
            TransactionDetails.SetCustomerId(customerId);
        }
        PaymentStatus = PaymentStatus.Paid;
        AddOrderPaidDomainEventAndTrackChanges();
    }

    private void AddOrderCreatedDomainEventAndTrackChanges()
    {
        // Only the three listed order types raise a creation event; any other OrderType value
        // falls through the switch and adds nothing.
        switch (OrderType)
        {
            case OrderType.Subscription:
                AddDomainEvent(new SubscriptionOrderCreated(Id, Price, UserId, PlanId, DiscountId));
                TrackChange(nameof(SubscriptionOrderCreated));
                break;
            case OrderType.SubscriptionRenewal:
                AddDomainEvent(new SubscriptionRenewalOrderCreated(Id, Price, UserId, PlanId, DiscountId));
                TrackChange(nameof(SubscriptionRenewalOrderCreated));
                break;
            case OrderType.Product:
                AddDomainEvent(new ProductOrderCreated(Id, Price, UserId, PlanId, DiscountId));
                TrackChange(nameof(ProductOrderCreated));
                break;
        }
    }

    private void AddOrderPaidDomainEventAndTrackChanges()
    {
        switch (OrderType)
        {
            case OrderType.Subscription:
                AddDomainEvent(new SubscriptionOrderPaid(Id, SubscriptionId, PlanId, UserId, Price, Attributes));
                TrackChange(nameof(SubscriptionOrderPaid));
                break;
            case OrderType.SubscriptionRenewal:
                AddDomainEvent(new SubscriptionRenewalOrderPaid(Id, SubscriptionId, PlanId, UserId, Price, Attributes));
                TrackChange(nameof(SubscriptionRenewalOrderPaid));
                break;
            case OrderType.Product:
                AddDomainEvent(new ProductOrderPaid(Id, PlanId, UserId, Price, Attributes));
                TrackChange(nameof(ProductOrderPaid));
                break;
        }
    }

    /// <inheritdoc />
    protected override void CheckInvariants()
    {
    }

    private void CheckPolicies()
    {
        // Checks run in order and the first failing one throws. A price of exactly zero passes,
        // which is how free orders are created.
        if (Price < decimal.Zero) throw OrderExceptions.PriceMinRangeIsInvalid();
        if (UserId.IsNullOrEmptyOrWhiteSpace()) throw OrderExceptions.UserIdIsRequired();
        if (PlanId.IsNullOrEmptyOrWhiteSpace()) throw OrderExceptions.PlanIdIsRequired();
        if (OrderType is OrderType.SubscriptionRenewal && SubscriptionId.IsNullOrEmptyOrWhiteSpace()) throw OrderExceptions.SubscriptionIdIsRequired();
    }
}
