/*
 * Stores a session id on an order: load it, call SetSessionId on the domain object, save it with a
 * version check, then publish the raised domain events.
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

namespace SeldeLia.DevKit.Payment.UseCases.Orders.SetSessionId;

internal class SetSessionIdUseCase : BaseCommandHandler, MediatR.IRequestHandler<SetSessionIdRequest, CommandResult>
{
    private readonly IOrderRepository _orderRepository;

    public SetSessionIdUseCase ( IOrderRepository orderRepository,
                                    IRequestDispatcher requestDispatcher,
                                    ILogger<SetSessionIdUseCase> logger )
        : base( requestDispatcher, logger )
    {
        _orderRepository = orderRepository;
    }

    public async Task<CommandResult> Handle( SetSessionIdRequest request, CancellationToken cancellationToken )
    {
        var order = await _orderRepository.GetByIdAsync(request.OrderId);

        // Unknown ids throw OrderNotFound, so nothing is saved or published.
        if (order == null)
            throw PaymentExceptions.OrderNotFound(request.OrderId);

        // Capturing the version before the change ties the update to the state that was read.
        // Publishing after the save means events follow a successful write only.
        var version = order.Version;
        order.SetSessionId(request.SessionId);
        await _orderRepository.ConcurrencySafeUpdateAsync(order, version);
        await PublishDomainEventsAsync(order.GetDomainEvents());

        return CommandResult.Create(string.Empty, order.Id);
    }
}
