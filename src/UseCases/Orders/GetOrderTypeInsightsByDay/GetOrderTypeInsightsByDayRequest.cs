/*
 * Query for daily order counts per order type between two date-times; the handler covers each
 * calendar day from FromDateTime's date to ToDateTime's date inclusive.
 */
using System;
using System.Collections.Generic;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Dtos;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderTypeInsightsByDay;

[DoNotLogQueryResult]
internal class GetOrderTypeInsightsByDayRequest(DateTime fromDateTime, DateTime toDateTime, QueryOptions? options = null) : BaseQuery<IEnumerable<GetOrderTypeInsightsByDayDto>>(options)
{
    public DateTime FromDateTime { get; } = fromDateTime;
    public DateTime ToDateTime { get; } = toDateTime;
}
