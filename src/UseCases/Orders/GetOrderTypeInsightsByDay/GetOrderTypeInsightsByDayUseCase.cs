/*
 * Builds a day-by-day series of order counts for each order type and fills gaps with zeros. It
 * lists every calendar day in the range, indexes the repository's rows as type to day to count,
 * and then emits one DTO per OrderType value with one point per listed day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Dtos;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderTypeInsightsByDay;

internal class GetOrderTypeInsightsByDayUseCase : BaseQueryHandler, IRequestHandler<GetOrderTypeInsightsByDayRequest, IEnumerable<GetOrderTypeInsightsByDayDto>>
{
    private readonly IOrderRepository _orderRepository;

    public GetOrderTypeInsightsByDayUseCase(IOrderRepository orderRepository, IMapper mapper, ILogger<GetOrderTypeInsightsByDayUseCase> logger) : base(mapper, logger)
    {
        _orderRepository = orderRepository;
    }

    public async Task<IEnumerable<GetOrderTypeInsightsByDayDto>> Handle(GetOrderTypeInsightsByDayRequest request, CancellationToken cancellationToken)
    {
        // Counts whole dates, with one added for the inclusive end. For example, day 1 at 18:00 to
        // day 3 at 09:00 gives 2 + 1 = 3 days. A To date one day before From gives zero days, and
        // any earlier To date makes Enumerable.Range throw.
        var allDates = Enumerable.Range(0, (request.ToDateTime.Date - request.FromDateTime.Date).Days + 1).Select(offset => request.FromDateTime.AddDays(offset).Date).ToList();
        var getDataResultFromRepository = await _orderRepository.GetOrdersCountByDayGroupedByOrderType(request.FromDateTime, request.ToDateTime);
        // The inner ToDictionary throws if the repository returns two rows of the same type for
        // one calendar day.
        var groupedByOrderType = getDataResultFromRepository.GroupBy(x => x.OrderType).ToDictionary(g => g.Key, g => g.ToDictionary(x => x.Day.Date, x => x.OrdersCount));
        return Enum.GetValues<OrderType>().Select(orderType =>
            {
                groupedByOrderType.TryGetValue(orderType, out var dateCounts);
                return new GetOrderTypeInsightsByDayDto
                {
                    OrderType = orderType,
                    Data = allDates.Select(date => new OrderTypeInsightsByDayDataPointsDto
                    {
                        Date = date.ToShortDateString(request.FromDateTime, request.ToDateTime),
                        Count = dateCounts != null && dateCounts.TryGetValue(date, out var count) ? count : 0
                    }).ToList()
                };
            }
        ).ToList();
    }
}
