/*
 * Marks a one-off product order as paid. Unlike the subscription path, it records no subscription
 * id, only the transaction and customer ids. The handler loads the order, applies the change and
 * stores it against its loaded version. It then publishes the domain events followed by an
 * OrderConfirmed event, and each step runs only if the one before it did not throw.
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

namespace SeldeLia.DevKit.Payment.UseCases.Orders.SetProductOrderAsPaid;

internal class SetProductOrderAsPaidUseCase : BaseCommandHandler,  IRequestHandler<SetProductOrderAsPaidRequest, CommandResult>
{
        private readonly IOrderRepository _orderRepository;
        
        public SetProductOrderAsPaidUseCase(
                IOrderRepository orderRepository, 
                IRequestDispatcher requestDispatcher,
                ILogger<SetProductOrderAsPaidUseCase> logger)
                : base(requestDispatcher, logger)
        {
                        _orderRepository = orderRepository;

        }

        public async Task<CommandResult> Handle(SetProductOrderAsPaidRequest request, CancellationToken cancellationToken)
        {
            // An id that matches no order yields null here, and the handler throws before anything
            // is changed or published.
            var order = await _orderRepository.GetByIdAsync(request.OrderId);
                
            if (order is null)
            {
                throw PaymentExceptions.OrderNotFound(request.OrderId);
            }
                
            // The version is captured before SetProductOrderAsPaid runs, so the store compares
            // against the version as loaded.
            var oldVersion =  order.Version;
                
            order.SetProductOrderAsPaid(request.TransactionId, request.CustomerId);
                
            await  _orderRepository.ConcurrencySafeUpdateAsync(order, oldVersion);

            await  PublishDomainEventsAsync(order.GetDomainEvents());
                
            // The event is built from the order after the update, so it carries the same plan,
            // user, price and attributes that were stored.
            var orderConfirmedIntegrationEvent = new OrderConfirmed(
                order.Id, 
                order.PlanId, 
                order.UserId, 
                order.Price,
                order.Attributes);
                
            await PublishIntegrationEventAsync(orderConfirmedIntegrationEvent);
                
            return  CommandResult.Create("", order.Id);
        }
}
