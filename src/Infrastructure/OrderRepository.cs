/*
 * Provides MongoDB queries over payment orders: existence checks, paid-order counts keyed by plan,
 * discount, subscription or user, a paged search with a matching count, aggregation-based
 * insights, a revenue total, and single-order lookups. SearchAsync and CountAsync both build their
 * criteria through GetFilter, so a page listing and its total are computed from identical
 * conditions. Every query runs against _orders, the context's Orders collection, which the
 * constructor also hands to the base repository. Caller-supplied date bounds are converted with
 * ToUniversalTime before being compared with CreationTime.
 */
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SeldeLia.DevKit.Contracts.Domain;

namespace SeldeLia.DevKit.Payment.Infrastructure;

internal class OrderRepository : MongoDbBaseAggregateRepository<Order>, IOrderRepository
{
    /// <summary>
    /// Read from dbContext.Orders, the same property passed to the base constructor, so queries
    /// here and base-class operations address the Orders collection of one context.
    /// </summary>
    private readonly IMongoCollection<Order> _orders;

    public OrderRepository(PaymentDbContext dbContext)
        : base(dbContext.Orders)
        => _orders = dbContext.Orders;

    /// <summary>
    /// Both conditions must hold: an order that carries the session id but has VerifiedSessionId
    /// false still yields false.
    /// </summary>
    public async Task<bool> AnyOrderByVerifiedSessionId(string sessionId)
    {
        var filter = Builders<Order>.Filter.And(
            Builders<Order>.Filter.Eq(x => x.TransactionDetails.SessionId, sessionId),
            Builders<Order>.Filter.Eq(x => x.TransactionDetails.VerifiedSessionId, true)
            );

        return await _orders.Find(filter).AnyAsync();
    }

    public async Task<bool> AnyPaidOrderByPlanId(string planId)
    {
        var filter = Builders<Order>.Filter.And(
            Builders<Order>.Filter.Eq(x => x.PlanId, planId),
            Builders<Order>.Filter.Eq(x => x.PaymentStatus, PaymentStatus.Paid)
        );

        return await _orders.Find(filter).AnyAsync();
    }

    /// <summary>
    /// Returns the driver task directly instead of awaiting it; callers get the same count as from
    /// the awaited siblings below.
    /// </summary>
    public Task<long> PaidOrdersCountByDiscountId(string discountId)
    {
        var filter = Builders<Order>.Filter.And(
            Builders<Order>.Filter.Eq(x => x.DiscountId, discountId),
            Builders<Order>.Filter.Eq(x => x.PaymentStatus, PaymentStatus.Paid)
        );

        return _orders.CountDocumentsAsync(filter);
    }

    public async Task<long> PaidOrdersCountBySubscriptionId(string subscriptionId)
    {
        var filter = Builders<Order>.Filter.And(
            Builders<Order>.Filter.Eq(x => x.SubscriptionId, subscriptionId),
            Builders<Order>.Filter.Eq(x => x.PaymentStatus, PaymentStatus.Paid)
        );

        return await _orders.CountDocumentsAsync(filter);
    }

    public async Task<long> PaidOrdersCountByUserId(string userId)
    {
        var filter = Builders<Order>.Filter.And(
            Builders<Order>.Filter.Eq(x => x.UserId, userId),
            Builders<Order>.Filter.Eq(x => x.PaymentStatus, PaymentStatus.Paid)
        );

        return await _orders.CountDocumentsAsync(filter);
    }

    public Task<long> PaidOrdersCountByPlanId(string planId)
    {
        var filter = Builders<Order>.Filter.And(
            Builders<Order>.Filter.Eq(x => x.PlanId, planId),
            Builders<Order>.Filter.Eq(x => x.PaymentStatus, PaymentStatus.Paid)
        );

        return _orders.CountDocumentsAsync(filter);
    }

    /// <summary>
    /// All three equalities are ANDed, so a paid order on the plan by a different user does not
    /// count.
    /// </summary>
    public Task<bool> UserHasAnyPaidOrderByPlanId(string userId, string planId)
    {
        var filter = Builders<Order>.Filter.And(
            Builders<Order>.Filter.Eq(x => x.PlanId, planId),
            Builders<Order>.Filter.Eq(x => x.UserId, userId),
            Builders<Order>.Filter.Eq(x => x.PaymentStatus, PaymentStatus.Paid)
        );

        return _orders.Find(filter).AnyAsync();
    }

    /// <summary>
    /// Pages are numbered from 1; the optional arguments are turned into one filter by GetFilter,
    /// and CountAsync with the same arguments gives the total across all pages.
    /// </summary>
    public async Task<IEnumerable<Order>> SearchAsync(string term, string discountId, string planId, string subscriptionId,
        string userId, PaymentGateway? paymentGateway, OrderType? orderType, PaymentStatus? status, int pageNumber, int recordsPerPage,
        SortOrder sortOrder, DateTime? fromDateTime, DateTime? toDateTime)
    {
        var filter = GetFilter(term, discountId, planId, subscriptionId, userId, paymentGateway, orderType, status, fromDateTime, toDateTime);

        // Any value other than SortOrder.Descending, including Ascending, sorts oldest first.
        var sort = sortOrder == SortOrder.Descending
            ? Builders<Order>.Sort.Descending(u => u.CreationTime.DateTime)
            : Builders<Order>.Sort.Ascending(u => u.CreationTime.DateTime);

        // Skip is recordsPerPage * (pageNumber - 1); for page 3 with 20 per page it skips 40 and
        // returns orders 41 to 60 in the chosen order.
        return await _orders.Find(filter)
            .Sort(sort)
            .Skip(recordsPerPage * (pageNumber - 1))
            .Limit(recordsPerPage)
            .ToListAsync();
    }

    public async Task<long> GetPaidOrdersCount()
    {
        var filter = Builders<Order>.Filter.Eq(t => t.PaymentStatus, PaymentStatus.Paid);

        return await _orders.CountDocumentsAsync(filter);
    }

    public async Task<long> GetOrdersCountByOrderType(OrderType orderType)
    {
        var filter = Builders<Order>.Filter.Eq(t => t.OrderType, orderType);

        return await _orders.CountDocumentsAsync(filter);
    }

    public async Task<long> GetOrdersCountByPaymentStatus(PaymentStatus status)
    {
        var filter = Builders<Order>.Filter.Eq(t => t.PaymentStatus, status);

        return await _orders.CountDocumentsAsync(filter);
    }

    /// <summary>
    /// Groups every order by payment status in one aggregation; a status with no orders produces no
    /// entry rather than a zero count.
    /// </summary>
    public async Task<IEnumerable<OrderStatusInsightsModel>> GetOrderStatusInsights()
    {
        return await _orders.Aggregate()
            .Group(o => o.PaymentStatus, g => new OrderStatusInsightsModel { PaymentStatus = g.Key, Count = g.Count() })
            .ToListAsync();
    }

    public async Task<IEnumerable<OrderTypeInsightsModel>> GetOrderTypeInsights()
    {
        return await _orders.Aggregate()
            .Group(o => o.OrderType, g => new OrderTypeInsightsModel { OrderType = g.Key, Count = g.Count() })
            .ToListAsync();
    }

    /// <summary>
    /// Both bounds are inclusive and converted to UTC first, then matching orders of the given type
    /// are grouped by the year, month and day of CreationTime.
    /// </summary>
    public async Task<Dictionary<DateTime, long>> GetOrdersCountByDay(OrderType orderType, DateTime fromDateTime,
        DateTime toDateTime)
    {
        var filter = Builders<Order>.Filter.And(
            Builders<Order>.Filter.Eq(t => t.OrderType, orderType),
            Builders<Order>.Filter.Gte(t => t.CreationTime.DateTime, fromDateTime.ToUniversalTime()),
            Builders<Order>.Filter.Lte(t => t.CreationTime.DateTime, toDateTime.ToUniversalTime())
        );

        var result = await _orders
            .Aggregate()
            .Match(filter)
            .Group(
                t => new { t.CreationTime.Year, t.CreationTime.Month, t.CreationTime.Day },
                g => new
                {
                    Date = new DateTime(g.Key.Year, g.Key.Month, g.Key.Day),
                    Count = g.LongCount()
                }
            )
            .SortBy(g => g.Date)
            .ToListAsync();
        
        // Grouping yields one document per calendar day, so keys are unique and ToDictionary meets
        // no duplicate; days without orders are simply absent, not zero.
        return result.ToDictionary(r => r.Date, r => r.Count);
    }

    /// <summary>
    /// Like GetOrdersCountByDay but without the order-type filter; the group key adds OrderType, so
    /// a day appears once for each type that had orders on it.
    /// </summary>
    public async Task<IEnumerable<(OrderType OrderType, DateTime Day, long OrdersCount)>> GetOrdersCountByDayGroupedByOrderType(
        DateTime fromDateTime,
        DateTime toDateTime)
    {
        var from = fromDateTime.ToUniversalTime();
        var to   = toDateTime.ToUniversalTime();

        var filter = Builders<Order>.Filter.And(
            Builders<Order>.Filter.Gte(t => t.CreationTime.DateTime, from),
            Builders<Order>.Filter.Lte(t => t.CreationTime.DateTime, to)
        );

        var result = await _orders
            .Aggregate()
            .Match(filter)
            .Group(
                o => new { o.OrderType, o.CreationTime.Year, o.CreationTime.Month, o.CreationTime.Day },
                g => new
                {
                    g.Key.OrderType,
                    Date = new DateTime(g.Key.Year, g.Key.Month, g.Key.Day),
                    Count = g.LongCount()
                }
            )
            .SortBy(x => x.Date)
            .ToListAsync();

        // Projects the materialized list into named tuples; a day with orders of two types gives
        // two tuples with the same Day.
        return result.Select(x => (x.OrderType, x.Date, x.Count));
    }


    /// <summary>
    /// Sums Price over paid orders only; orders in any other status do not affect the total.
    /// </summary>
    public async Task<decimal> GetNetRevenueAmount()
    {
        var filter = Builders<Order>.Filter.Eq(t => t.PaymentStatus, PaymentStatus.Paid);

        // A null _id makes the group stage collapse every matched order into one document whose
        // total field is the sum of the stored Price field.
        var projection = new BsonDocument
        {
            { "_id", BsonNull.Value },
            { "total", new BsonDocument("$sum", "$Price") }
        };

        var result = await _orders.Aggregate()
            .Match(filter)
            .Group(projection)
            .FirstOrDefaultAsync();

        // With no paid orders the match leaves nothing to group, the aggregation returns no
        // document, result is null and the method returns 0.
        return result?["total"].AsDecimal ?? 0m;
    }

    /// <summary>
    /// Uses the same GetFilter call as SearchAsync, without paging, so the count equals the number
    /// of orders reachable across all search pages.
    /// </summary>
    public async Task<long> CountAsync(string term, string discountId, string planId, string subscriptionId, string userId,
        PaymentGateway? paymentGateway, OrderType? orderType, PaymentStatus? status, DateTime? fromDateTime, DateTime? toDateTime)
    {
        var filter = GetFilter(term, discountId, planId, subscriptionId, userId, paymentGateway, orderType, status, fromDateTime, toDateTime);

        return await _orders.CountDocumentsAsync(filter);
    }

    /// <summary>
    /// Adds one condition per supplied criterion and ANDs them; string criteria that are null,
    /// empty or whitespace are skipped, as are nullable values without a value.
    /// </summary>
    private FilterDefinition<Order> GetFilter(string term, string discountId, string planId, string subscriptionId, string userId,
        PaymentGateway? paymentGateway, OrderType? orderType, PaymentStatus? status, DateTime? fromDateTime, DateTime? toDateTime)
    {
        var builder = Builders<Order>.Filter;

        var filters = new List<FilterDefinition<Order>>();

        if (!planId.IsNullOrEmptyOrWhiteSpace())
        {
            filters.Add(builder.Eq(u => u.PlanId, planId));
        }

        if (paymentGateway.HasValue)
        {
            filters.Add(builder.Eq(u => u.PaymentGateway, paymentGateway.Value));
        }

        if (orderType.HasValue)
        {
            filters.Add(builder.Eq(u => u.OrderType, orderType.Value));
        }

        if (status.HasValue)
        {
            filters.Add(builder.Eq(u => u.PaymentStatus, status.Value));
        }

        if (!subscriptionId.IsNullOrEmptyOrWhiteSpace())
        {
            filters.Add(builder.Eq(u => u.SubscriptionId, subscriptionId));
        }

        if (!userId.IsNullOrEmptyOrWhiteSpace())
        {
            filters.Add(builder.Eq(u => u.UserId, userId));
        }

        if (!discountId.IsNullOrEmptyOrWhiteSpace())
        {
            filters.Add(builder.Eq(u => u.DiscountId, discountId));
        }

        if (fromDateTime.HasValue)
        {
            // The from and to bounds are independent, so supplying only one leaves the range open
            // on the other side; both ends are inclusive.
            filters.Add(builder.Gte(t => t.CreationTime.DateTime, fromDateTime.Value.ToUniversalTime()));
        }

        if (toDateTime.HasValue)
        {
            filters.Add(builder.Lte(t => t.CreationTime.DateTime, toDateTime.Value.ToUniversalTime()));
        }

        if (!term.IsNullOrEmptyOrWhiteSpace())
        {
            // Escaping makes the term match literally, so "a.b" matches only the text "a.b" and
            // not "axb"; the "i" option makes it a case-insensitive substring match.
            term = Regex.Escape(term);
            // The term matches when it occurs in any one of the five id fields, and this OR group
            // is ANDed with the other criteria.
            filters.Add(builder.Or(
                                 builder.Regex(u => u.UserId, new BsonRegularExpression(term, "i")),
                                 builder.Regex(u => u.PlanId, new BsonRegularExpression(term, "i")),
                                 builder.Regex(u => u.SubscriptionId, new BsonRegularExpression(term, "i")),
                                 builder.Regex(u => u.TransactionDetails.TransactionId, new BsonRegularExpression(term, "i")),
                                 builder.Regex(u => u.DiscountId, new BsonRegularExpression(term, "i"))));
        }

        // With no criteria the Empty filter matches every order, so search and count then cover
        // the whole collection.
        if (filters.Count <= 0)
        {
            return builder.Empty;
        }

        return builder.And(filters);
    }

    /// <summary>
    /// Returns the earliest paid order of type Subscription for the subscription, or null when
    /// there is none.
    /// </summary>
    public async Task<Order> GetFirstPaidSubscriptionOrderBySubscriptionIdAsync(string subscriptionId)
    {
        var filter = Builders<Order>.Filter.And(
            Builders<Order>.Filter.Eq(x => x.SubscriptionId, subscriptionId),
            Builders<Order>.Filter.Eq(x => x.OrderType, OrderType.Subscription),
            Builders<Order>.Filter.Eq(x => x.PaymentStatus, PaymentStatus.Paid)
        );
        
        // Sorts on CreationTime itself, whereas SearchAsync and the date filters use
        // CreationTime.DateTime.
        var sort = Builders<Order>.Sort.Ascending(x => x.CreationTime);
        
        return await _orders.Find(filter)
            .Sort(sort)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Matches on session id alone, regardless of VerifiedSessionId, and returns null when no order
    /// matches; with no sort, which of several matches comes back is not defined.
    /// </summary>
    public async Task<Order> GetOrderBySessionIdAsync(string sessionId)
    {
        var filter = Builders<Order>.Filter.Eq(x => x.TransactionDetails.SessionId, sessionId);

        return await _orders.Find(filter).FirstOrDefaultAsync();
    }
}
