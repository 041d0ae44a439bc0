/*
 * Public order service contract whose members are all asynchronous and wrap their value in Result.
 * It covers lookups, totals, creation of three order kinds from input DTOs, status changes by
 * order id, and search and insight queries.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Dtos;

namespace SeldeLia.DevKit.Payment.Services.Orders;

public interface IOrderService
{
  Task<Result<GetOrderDto>> GetOrder(string id);

  Task<Result<long>> GetPaidOrdersCount();

  Task<Result<decimal>> GetNetRevenueAmount();

  Task<Result<CommandResult>> CreateSubscriptionOrder(CreateSubscriptionOrderDto input);

  Task<Result<CommandResult>> CreateSubscriptionRenewalOrder(CreateSubscriptionRenewalOrderDto input);

  Task<Result<CommandResult>> CreateProductOrder(CreateProductOrderDto input);

  /// <summary>
  /// transactionId and customerId default to an empty string, so callers may omit them.
  /// </summary>
  Task<Result<CommandResult>> SetProductOrderAsPaid(string orderId, string transactionId = "", string customerId = "");

  /// <summary>
  /// Same optional ids as the product variant, plus a required subscriptionId.
  /// </summary>
  Task<Result<CommandResult>> SetSubscriptionOrderAsPaid(string orderId, string subscriptionId, string transactionId = "", string customerId = "");

  Task<Result<CommandResult>> SetOrderAsRefunded(string orderId);
  
  /// <summary>
  /// Takes one input DTO and returns its results in a SearchOutputDto wrapper.
  /// </summary>
  Task<Result<SearchOutputDto<GetOrderDto>>> SearchOrders(SearchOrdersInputDto input);

  Task<Result<IEnumerable<GetOrderTypeInsightsDto>>> GetOrderTypeInsights();
  
  Task<Result<IEnumerable<GetOrderStatusInsightsDto>>> GetOrderStatusInsights();

  Task<Result<IEnumerable<GetOrderTypeInsightsByDayDto>>> GetOrderTypeInsightsByDay(SearchInsightsInputDto input);

  Task<Result<GetOrderDto>> GetOrderBySubscriptionId(string subscriptionId);
  Task<Result<GetOrderDto>> GetOrderBySessionId(string sessionId);
}
