/*
 * Verifies an order's session id: load the order, call VerifySessionId on the domain object, save
 * it with a version check, then publish the domain events it raised.
 */
using SeldeLia.DevKit.Core.Helpers;
using System;
using System.Threading;
using System.Threading.Tasks;
using SeldeLia.DevKit.Application.Services;
using AutoMapper;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Exceptions;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.VerifySessionId;

internal class VerifySessionIdUseCase : BaseCommandHandler, MediatR.IRequestHandler<VerifySessionIdRequest, CommandResult>
{
    private readonly IOrderRepository _orderRepository;

    public VerifySessionIdUseCase ( IOrderRepository orderRepository,
                                    IRequestDispatcher requestDispatcher,
                                    ILogger<VerifySessionIdUseCase> logger )
        : base( requestDispatcher, logger )
    {
        _orderRepository = orderRepository;
    }

    public async Task<CommandResult> Handle( VerifySessionIdRequest request, CancellationToken cancellationToken )
    {
        var order= await _orderRepository.GetByIdAsync(request.OrderId);

        if (order == null)
            throw PaymentExceptions.OrderNotFound(request.OrderId);

        // The version is taken before the domain call so the save is checked against the loaded
        // state. Events are published only once the save has returned.
        var version = order.Version;
        order.VerifySessionId();
        await _orderRepository.ConcurrencySafeUpdateAsync(order, version);
        await PublishDomainEventsAsync(order.GetDomainEvents());

        return CommandResult.Create(string.Empty, order.Id);
    }
}
