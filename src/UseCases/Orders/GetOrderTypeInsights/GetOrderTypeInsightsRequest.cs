/*
 * Query for order counts per order type; it takes only shared query options and is marked
 * DoNotLogQueryResult.
 */
using System.Collections.Generic;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Dtos;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderTypeInsights;

[DoNotLogQueryResult]
internal class GetOrderTypeInsightsRequest(QueryOptions queryOptions) : BaseQuery<IEnumerable<GetOrderTypeInsightsDto>> (queryOptions);
