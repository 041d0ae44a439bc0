/*
 * Handles the renewal-order command by building the order through the domain factory, adding it
 * through the repository, and then publishing the events the order raised. It returns a result
 * that carries the new order's id and an empty message.
 */
using System.Threading;
using System.Threading.Tasks;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Domain;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.CreateSubscriptionRenewalOrder;

internal class CreateSubscriptionRenewalOrderUseCase : BaseCommandHandler, IRequestHandler<CreateSubscriptionRenewalOrderRequest, CommandResult>
{
    private readonly IOrderRepository _orderRepository;

    public CreateSubscriptionRenewalOrderUseCase(IOrderRepository orderRepository, IRequestDispatcher requestDispatcher, ILogger<CreateSubscriptionRenewalOrderUseCase> logger) : base(requestDispatcher, logger)
    {
        _orderRepository = orderRepository;
    }

    public async Task<CommandResult> Handle(CreateSubscriptionRenewalOrderRequest request, CancellationToken cancellationToken)
    {
        var order = Order.CreateSubscriptionRenewalOrder(request.Price, request.UserId, request.SubscriptionId, request.PlanId, request.PaymentGateway, request.Attributes);
        await _orderRepository.AddAsync(order);
        // Events go out only after AddAsync completes, so their handlers run after the order has
        // been handed to the repository, and an exception from AddAsync stops any event from being
        // published.
        await PublishDomainEventsAsync(order.GetDomainEvents(), default);
        return CommandResult.Create(string.Empty, order.Id);
    }
}
