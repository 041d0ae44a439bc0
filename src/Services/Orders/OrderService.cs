/*
 * Exposes order operations by turning each call into a request object and handing it to the
 * request dispatcher, whose Result it returns unchanged. Reads go through SendQuery and writes
 * through SendCommand, which returns a CommandResult. The class keeps no state beyond the
 * dispatcher given to its ApplicationService base, and it serves both IOrderService and
 * IInternalOrderService with the same methods.
 */
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Dtos;
using SeldeLia.DevKit.Payment.Models;
using SeldeLia.DevKit.Payment.UseCases.Orders.CreateProductOrder;
using SeldeLia.DevKit.Payment.UseCases.Orders.CreateSubscriptionOrder;
using SeldeLia.DevKit.Payment.UseCases.Orders.CreateSubscriptionRenewalOrder;
using SeldeLia.DevKit.Payment.UseCases.Orders.GetNetRevenueAmount;
using SeldeLia.DevKit.Payment.UseCases.Orders.GetOrder;
using SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderBySessionId;
using SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderBySubscriptionId;
using SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderStatusInsights;
using SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderTypeInsights;
using SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderTypeInsightsByDay;
using SeldeLia.DevKit.Payment.UseCases.Orders.GetPaidOrdersCount;
using SeldeLia.DevKit.Payment.UseCases.Orders.SearchOrders;
using SeldeLia.DevKit.Payment.UseCases.Orders.SetOrderAsRefunded;
using SeldeLia.DevKit.Payment.UseCases.Orders.SetProductOrderAsPaid;
using SeldeLia.DevKit.Payment.UseCases.Orders.SetSessionId;
using SeldeLia.DevKit.Payment.UseCases.Orders.SetSubscriptionOrderAsPaid;
using SeldeLia.DevKit.Payment.UseCases.Orders.VerifySessionId;

namespace SeldeLia.DevKit.Payment.Services.Orders;

/// <summary>
/// The dispatcher passed to the base class is read back as _requestDispatcher in every method
/// below.
/// </summary>
internal class OrderService(IRequestDispatcher requestDispatcher) : ApplicationService(requestDispatcher),
    IOrderService,
    IInternalOrderService
{
    /// <summary>
    /// The aggregate queries for paid count, revenue and insights each pass a QueryOptions with
    /// countTotal set to true.
    /// </summary>
    public async Task<Result<long>> GetPaidOrdersCount() =>
        await _requestDispatcher.SendQuery(new GetPaidOrdersCountRequest(new QueryOptions(countTotal: true)));

    public async Task<Result<decimal>> GetNetRevenueAmount() =>
        await _requestDispatcher.SendQuery(new GetNetRevenueAmountRequest(new QueryOptions(countTotal: true)));

    /// <summary>
    /// Request arguments are positional, so the ten DTO fields must stay in the constructor's
    /// order; swapping two prices of the same type would still compile.
    /// </summary>
    public async Task<Result<CommandResult>> CreateProductOrder(CreateProductOrderDto input) =>
        await _requestDispatcher.SendCommand(new CreateProductOrderRequest(input.Price, input.UserId,
            input.PlanId, input.DiscountId, input.Attributes, input.PaymentGateway, input.PlanOneTimePrice,
            input.PlanRecurringPrice, input.DiscountedOneTimePrice, input.DiscountedRecurringPrice));

    /// <summary>
    /// Takes the same fields in the same order as CreateProductOrder; only the request type
    /// differs.
    /// </summary>
    public async Task<Result<CommandResult>> CreateSubscriptionOrder(CreateSubscriptionOrderDto input) =>
        await _requestDispatcher.SendCommand(new CreateSubscriptionOrderRequest(input.Price, input.UserId,
            input.PlanId, input.DiscountId, input.Attributes, input.PaymentGateway, input.PlanOneTimePrice,
            input.PlanRecurringPrice, input.DiscountedOneTimePrice, input.DiscountedRecurringPrice));

    /// <summary>
    /// The renewal request puts SubscriptionId between UserId and PlanId, carries no discount or
    /// plan price fields, and takes Attributes last, unlike the two create methods above.
    /// </summary>
    public async Task<Result<CommandResult>> CreateSubscriptionRenewalOrder(
        CreateSubscriptionRenewalOrderDto input) =>
        await _requestDispatcher.SendCommand(new CreateSubscriptionRenewalOrderRequest(input.Price, input.UserId,
            input.SubscriptionId, input.PlanId, input.PaymentGateway, input.Attributes));

    public async Task<Result<GetOrderDto>> GetOrder(string id) =>
        await _requestDispatcher.SendQuery(new GetOrderRequest(id));

    /// <summary>
    /// All thirteen filter, paging, sort and date-range fields are forwarded positionally in this
    /// order.
    /// </summary>
    public async Task<Result<SearchOutputDto<GetOrderDto>>> SearchOrders(SearchOrdersInputDto input) =>
        await _requestDispatcher.SendQuery(new SearchOrdersRequest(input.Term,
            input.DiscountId, input.PlanId, input.SubscriptionId, input.UserId, input.PaymentGateway, input.OrderType,
            input.Status, input.PageNumber, input.RecordsPerPage, input.SortOrder, input.FromDateTime,
            input.ToDateTime));

    /// <summary>
    /// orderId, transactionId and customerId are all strings, so their order here is the only guard
    /// against mixing them up.
    /// </summary>
    public async Task<Result<CommandResult>> SetProductOrderAsPaid(string orderId, string transactionId,
        string customerId) =>
        await _requestDispatcher.SendCommand(new SetProductOrderAsPaidRequest(orderId, transactionId, customerId));

    public async Task<Result<CommandResult>> SetSessionId(string orderId, string sessionId) =>
        await _requestDispatcher.SendCommand(new SetSessionIdRequest(orderId, sessionId));

    /// <summary>
    /// subscriptionId comes second, before transactionId and customerId, unlike
    /// SetProductOrderAsPaid.
    /// </summary>
    public async Task<Result<CommandResult>> SetSubscriptionOrderAsPaid(string orderId, string subscriptionId,
        string transactionId, string customerId) =>
        await _requestDispatcher.SendCommand(new SetSubscriptionOrderAsPaidRequest(orderId, subscriptionId,
            transactionId, customerId));

    /// <summary>
    /// Sent as a command rather than a query, so it returns a CommandResult instead of order data.
    /// </summary>
    public async Task<Result<CommandResult>> VerifySessionId(string orderId) =>
        await _requestDispatcher.SendCommand(new VerifySessionIdRequest(orderId));

    public async Task<Result<CommandResult>> SetOrderAsRefunded(string orderId) =>
        await _requestDispatcher.SendCommand(new SetOrderAsRefundedRequest(orderId));

    public async Task<Result<IEnumerable<GetOrderTypeInsightsDto>>> GetOrderTypeInsights() =>
        await _requestDispatcher.SendQuery(new GetOrderTypeInsightsRequest(new QueryOptions(countTotal: true)));

    public async Task<Result<IEnumerable<GetOrderStatusInsightsDto>>> GetOrderStatusInsights() =>
        await _requestDispatcher.SendQuery(new GetOrderStatusInsightsRequest(new QueryOptions(countTotal: true)));

    /// <summary>
    /// Only the date range from SearchInsightsInputDto is used, passed with countTotal set to true.
    /// </summary>
    public async Task<Result<IEnumerable<GetOrderTypeInsightsByDayDto>>> GetOrderTypeInsightsByDay(
        SearchInsightsInputDto input) =>
        await _requestDispatcher.SendQuery(new GetOrderTypeInsightsByDayRequest(input.FromDateTime, input.ToDateTime,
            new QueryOptions(countTotal: true)));

    /// <summary>
    /// Both lookups return a single GetOrderDto result for the given identifier.
    /// </summary>
    public async Task<Result<GetOrderDto>> GetOrderBySubscriptionId(string subscriptionId) =>
        await _requestDispatcher.SendQuery(new GetOrderBySubscriptionIdRequest(subscriptionId));

    public async Task<Result<GetOrderDto>> GetOrderBySessionId(string sessionId) =>
        await _requestDispatcher.SendQuery(new GetOrderBySessionIdRequest(sessionId));
}
