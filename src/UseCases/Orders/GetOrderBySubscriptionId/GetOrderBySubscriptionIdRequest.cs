/*
 * Query for an order by subscription id, which the handler answers through the repository's
 * first-paid-subscription-order lookup.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Dtos;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderBySubscriptionId;

internal class GetOrderBySubscriptionIdRequest(string subscriptionId, QueryOptions? options = null) : BaseQuery<GetOrderDto>(options)
{
    public string SubscriptionId { get; } = subscriptionId;
}
