/*
 * Answers the payment-status insight query by copying each repository row's status and count into
 * a new DTO. ToList runs the projection before returning, so the caller gets a finished list
 * rather than a deferred sequence over the repository result. An empty repository result gives an
 * empty list.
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

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderStatusInsights;

internal class GetOrderStatusInsightsUseCase : BaseQueryHandler, IRequestHandler<GetOrderStatusInsightsRequest, IEnumerable<GetOrderStatusInsightsDto>>
{
    private readonly IOrderRepository _orderRepository;

    public GetOrderStatusInsightsUseCase(IMapper mapper, IOrderRepository orderRepository, ILogger<GetOrderStatusInsightsUseCase> logger) : base(mapper, logger)
    {
        _orderRepository = orderRepository;
    }

    public async Task<IEnumerable<GetOrderStatusInsightsDto>> Handle(GetOrderStatusInsightsRequest request, CancellationToken cancellationToken)
    {
        var orderStatusInsights = await _orderRepository.GetOrderStatusInsights();
        return orderStatusInsights.Select(x => new GetOrderStatusInsightsDto()
        {
            PaymentStatus = x.PaymentStatus,
            Count = x.Count
        }).ToList();
    }
}
