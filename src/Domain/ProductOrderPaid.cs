using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Payment.Domain;

/*
 * OrderId: the order ID
 */
public record ProductOrderPaid(string OrderId, string PlanId, string UserId, decimal Price,
                               Dictionary<string, string> Attributes) : IDomainEvent;
