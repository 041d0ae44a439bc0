/*
 * Domain event recording that an order's session identifier was verified.
 */
using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Payment.Domain;

public record OrderSessionIdVerified(string OrderId, string SessionId) : IDomainEvent;
