/*
 * Handles CreateSubscriptionOrderRequest through MediatR. It creates the order with
 * Order.CreateSubscriptionOrder, adds it through the order repository, publishes the order's
 * domain events and returns the order's Id in a CommandResult.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Domain;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.CreateSubscriptionOrder;

internal class CreateSubscriptionOrderUseCase(IOrderRepository orderRepository, IRequestDispatcher requestDispatcher, ILogger<CreateSubscriptionOrderUseCase> logger) : BaseCommandHandler(requestDispatcher, logger), IRequestHandler<CreateSubscriptionOrderRequest, CommandResult>
{
    private readonly IOrderRepository _orderRepository = orderRepository;

    public async Task<CommandResult> Handle(CreateSubscriptionOrderRequest request, CancellationToken cancellationToken)
    {
        var order = Order.CreateSubscriptionOrder(request.Price, request.UserId, request.PlanId, request.DiscountId, request.Attributes, request.PaymentGateway, request.PlanOneTimePrice, request.PlanRecurringPrice, request.DiscountedOneTimePrice, request.DiscountedRecurringPrice);

        // Storing comes first, so a failure in AddAsync stops the handler before any domain event
        // is published.
        await _orderRepository.AddAsync(order);

        await PublishDomainEventsAsync(order.GetDomainEvents(), default);

        // The returned Id is the one on the order after it was added.
        return CommandResult.Create("", order.Id);
    }
}
