/*
 * Turns the repository's per-type order counts into DTOs, one per row, copying the type and its
 * count. Only types present in the repository result appear, unlike the by-day insight, which
 * emits every enum value. ToList runs the projection here so the returned list is complete.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Dtos;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderTypeInsights;

internal class GetOrderTypeInsightsUseCase : BaseQueryHandler, IRequestHandler<GetOrderTypeInsightsRequest, IEnumerable<GetOrderTypeInsightsDto>>
{
    private readonly IOrderRepository _orderRepository;

    public GetOrderTypeInsightsUseCase(IMapper mapper, IOrderRepository orderRepository, ILogger<GetOrderTypeInsightsUseCase> logger) : base(mapper, logger)
    {
        _orderRepository = orderRepository;
    }

    public async Task<IEnumerable<GetOrderTypeInsightsDto>> Handle(GetOrderTypeInsightsRequest request, CancellationToken cancellationToken)
    {
        var orderTypesInsights = await _orderRepository.GetOrderTypeInsights();
        return orderTypesInsights.Select(x => new GetOrderTypeInsightsDto
        {
            OrderType = x.OrderType,
            Count = x.Count
        }).ToList();
    }
}
