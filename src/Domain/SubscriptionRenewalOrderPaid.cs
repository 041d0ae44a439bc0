using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Payment.Domain;

/*
 * OrderId: the renewal order ID
 * SubscriptionId: the connected subscription to be renewed
 * PlanId: the new plan
 * UserId: the subscription's owner
 */
public record SubscriptionRenewalOrderPaid(string OrderId, string SubscriptionId, string PlanId, string UserId,
                                          decimal Price, Dictionary<string, string> Attributes) : IDomainEvent;
