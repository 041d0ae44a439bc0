/*
 * Domain event recording the session identifier assigned to an order.
 */
using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Payment.Domain;

public record OrderSessionIdSet(string OrderId, string SessionId) : IDomainEvent;
