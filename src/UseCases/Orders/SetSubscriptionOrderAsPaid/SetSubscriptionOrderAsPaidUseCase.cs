/*
 * Marks a subscription order as paid when a request is dispatched. The handler loads the order
 * through the repository, applies the paid state with the subscription, transaction and customer
 * ids, and stores the order against the version it was loaded with. Only after that store returns
 * does it publish the order's domain events, then an OrderConfirmed event built from the order's
 * fields. A store that throws therefore publishes nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.IntegrationEvents;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Domain.Services;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.SetSubscriptionOrderAsPaid;

internal class SetSubscriptionOrderAsPaidUseCase : BaseCommandHandler,  IRequestHandler<SetSubscriptionOrderAsPaidRequest, CommandResult>
{
        private readonly IOrderRepository _orderRepository;
        
        public SetSubscriptionOrderAsPaidUseCase(
                IOrderRepository orderRepository, 
                IRequestDispatcher requestDispatcher,
                ILogger<SetSubscriptionOrderAsPaidUseCase> logger)
                : base(requestDispatcher, logger)
        {
                        _orderRepository = orderRepository;

        }

        public async Task<CommandResult> Handle(SetSubscriptionOrderAsPaidRequest request, CancellationToken cancellationToken)
        {
            var order = await _orderRepository.GetByIdAsync(request.OrderId);
                
            if (order is null)
            {
                throw PaymentExceptions.OrderNotFound(request.OrderId);
            }
                
            // Version is read before the order is changed, so the repository receives the value as
            // loaded rather than whatever the mutation leaves.
            var oldVersion =  order.Version;
                
            order.SetSubscriptionOrderAsPaid(request.SubscriptionId, request.TransactionId, request.CustomerId);
                
            await  _orderRepository.ConcurrencySafeUpdateAsync(order, oldVersion);

            await  PublishDomainEventsAsync(order.GetDomainEvents());
                
            var orderConfirmedIntegrationEvent = new OrderConfirmed(
                order.Id, 
                order.PlanId, 
                order.UserId, 
                order.Price,
                order.Attributes);
                
            // This line runs only if publishing the domain events did not throw.
            await PublishIntegrationEventAsync(orderConfirmedIntegrationEvent);
                
            // The result carries the order's id.
            return  CommandResult.Create("", order.Id);
        }
}
