/*
 * Handles the paid-orders count query by asking the order repository for the count and returning
 * it as a long.
 */
using SeldeLia.DevKit.Core.Helpers;
using System;
using System.Threading;
using System.Threading.Tasks;
using SeldeLia.DevKit.Application.Queries;
using AutoMapper;
using SeldeLia.DevKit.Payment.Domain;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetPaidOrdersCount;

internal class GetPaidOrdersCountUseCase : BaseQueryHandler, MediatR.IRequestHandler<GetPaidOrdersCountRequest, long>
{
    private readonly IOrderRepository _orderRepository;

    /// <summary>
    /// The mapper and logger go to BaseQueryHandler; only the repository is kept by this class.
    /// </summary>
    public GetPaidOrdersCountUseCase(IMapper mapper,
                                     IOrderRepository orderRepository,
                                     ILogger<GetPaidOrdersCountUseCase> logger) : base(mapper, logger)
    {
        _orderRepository = orderRepository;
    }

    public async Task<long> Handle(GetPaidOrdersCountRequest request, CancellationToken cancellationToken)
    {
        return await _orderRepository.GetPaidOrdersCount();
    }
}
