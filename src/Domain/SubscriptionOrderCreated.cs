/*
 * Immutable IDomainEvent record with the same five fields, typed as a subscription order event.
 */
using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Payment.Domain;

public record SubscriptionOrderCreated(string OrderId, decimal Price, string UserId, string PlanId, string DiscountId) : IDomainEvent;
