/*
 * Handles CreateProductOrderRequest through MediatR. It builds the order with
 * Order.CreateProductOrder, adds it to the order repository, publishes the order's domain events
 * and returns a CommandResult carrying the new order's Id.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Domain;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.CreateProductOrder;

internal class CreateProductOrderUseCase(IOrderRepository orderRepository, IRequestDispatcher requestDispatcher, ILogger<CreateProductOrderUseCase> logger) : BaseCommandHandler(requestDispatcher, logger), IRequestHandler<CreateProductOrderRequest, CommandResult>
{
    private readonly IOrderRepository _orderRepository = orderRepository;

    public async Task<CommandResult> Handle(CreateProductOrderRequest request, CancellationToken cancellationToken)
    {
        var order = Order.CreateProductOrder(request.Price, request.UserId, request.PlanId, request.DiscountId, request.Attributes, request.PaymentGateway, request.PlanOneTimePrice, request.PlanRecurringPrice, request.DiscountedOneTimePrice, request.DiscountedRecurringPrice);

        // The order is stored before its events are published. If AddAsync throws, no events are
        // published for that order.
        await _orderRepository.AddAsync(order);

        await PublishDomainEventsAsync(order.GetDomainEvents(), default);

        // The Id is read after the add and returned so the caller can refer to the created order.
        return CommandResult.Create("", order.Id);
    }
}
