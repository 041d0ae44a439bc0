/*
 * Domain event recording a refunded product order with its plan, user and price.
 */
using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Payment.Domain;

public record ProductOrderRefunded(
    string OrderId,
    string PlanId,
    string UserId,
    decimal Price) : IDomainEvent;
