/*
 * Answers the net-revenue query by returning the repository's figure unchanged. The handler does
 * no filtering or arithmetic of its own, and it passes neither the request's query options nor the
 * cancellation token to the repository.
 */
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Payment.Domain;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetNetRevenueAmount;

internal class GetNetRevenueAmountUseCase : BaseQueryHandler, IRequestHandler<GetNetRevenueAmountRequest, decimal>
{
    private readonly IOrderRepository _orderRepository;

    public GetNetRevenueAmountUseCase(IMapper mapper, IOrderRepository orderRepository, ILogger<GetNetRevenueAmountUseCase> logger) : base(mapper, logger)
    {
        _orderRepository = orderRepository;
    }

    public async Task<decimal> Handle(GetNetRevenueAmountRequest request, CancellationToken cancellationToken)
    {
        return await _orderRepository.GetNetRevenueAmount();
    }
}
