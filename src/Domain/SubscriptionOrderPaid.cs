/*
 * Event raised when a subscription order is paid, carrying its ids, price and attributes.
 */
using System.Collections.Generic;
using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Payment.Domain;

public record SubscriptionOrderPaid(string OrderId, string SubscriptionId, string PlanId, string UserId, decimal Price, Dictionary<string, string> Attributes) : IDomainEvent;
