/*
 * Query for order counts per payment status; it takes only shared query options and is marked
 * DoNotLogQueryResult.
 */
using System.Collections.Generic;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Dtos;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderStatusInsights;

[DoNotLogQueryResult]
internal class GetOrderStatusInsightsRequest(QueryOptions queryOptions) : BaseQuery<IEnumerable<GetOrderStatusInsightsDto>> (queryOptions);
