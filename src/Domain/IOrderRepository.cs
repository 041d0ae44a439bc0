/*
 * Declares order-specific queries on top of the shared aggregate repository for Order: existence
 * checks, filtered search with a matching count, counts and totals, per-day counts and insight
 * projections, and single-order lookups. SearchAsync and CountAsync take the same filter
 * parameters, so a page and its total can come from identical criteria. Only SearchAsync adds
 * paging and sort order.
 */
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Domain.Services;
using SeldeLia.DevKit.Payment.Models;

namespace SeldeLia.DevKit.Payment.Domain;

public interface IOrderRepository : IBaseAggregateRepository<Order>
{
  #region Read
  Task<bool> AnyOrderByVerifiedSessionId(string sessionId);

  Task<bool> AnyPaidOrderByPlanId(string planId);

  /// <summary>
  /// pageNumber, recordsPerPage and sortOrder are the only parameters CountAsync lacks, so a filter
  /// added to one signature needs adding to the other.
  /// </summary>
  Task<IEnumerable<Order>> SearchAsync(string term, string discountId, string planId, string subscriptionId, string userId, PaymentGateway? paymentGateway, OrderType? orderType, PaymentStatus? status, int pageNumber, int recordsPerPage, SortOrder sortOrder, DateTime? fromDateTime, DateTime? toDateTime);

  Task<long> CountAsync(string term, string discountId, string planId, string subscriptionId, string userId, PaymentGateway? paymentGateway, OrderType? orderType, PaymentStatus? status, DateTime? fromDateTime, DateTime? toDateTime);

  Task<long> PaidOrdersCountByDiscountId(string discountId);
  
  Task<long> PaidOrdersCountByPlanId(string planId);
  
  Task<bool> UserHasAnyPaidOrderByPlanId(string userId, string planId);

  Task<long> PaidOrdersCountBySubscriptionId(string subscriptionId);
  
  Task<long> PaidOrdersCountByUserId(string userId);

  Task<long> GetPaidOrdersCount();
  
  Task<decimal> GetNetRevenueAmount();

  Task<long> GetOrdersCountByOrderType(OrderType orderType);

  Task<long> GetOrdersCountByPaymentStatus(PaymentStatus status);

  /// <summary>
  /// Keyed by DateTime, so each day value appears at most once in the result.
  /// </summary>
  Task<Dictionary<DateTime, long>> GetOrdersCountByDay(OrderType orderType, DateTime fromDateTime, DateTime toDateTime);

  Task<IEnumerable<OrderStatusInsightsModel>> GetOrderStatusInsights() ;

  Task<IEnumerable<OrderTypeInsightsModel>> GetOrderTypeInsights();

  Task<IEnumerable<(OrderType OrderType, DateTime Day, long OrdersCount)>> GetOrdersCountByDayGroupedByOrderType(DateTime fromDateTime, DateTime toDateTime);

  Task<Order> GetFirstPaidSubscriptionOrderBySubscriptionIdAsync(string subscriptionId);
  
  Task<Order> GetOrderBySessionIdAsync(string sessionId);
  #endregion
}
