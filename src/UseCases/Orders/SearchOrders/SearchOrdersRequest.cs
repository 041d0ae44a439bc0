/*
 * Query carrying the filters, paging and sort order for an order search, answered with a
 * SearchOutputDto of GetOrderDto items. Values are set once in the constructor and exposed through
 * read-only properties.
 */
using System;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Dtos;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.SearchOrders;

internal class SearchOrdersRequest : BaseQuery<SearchOutputDto<GetOrderDto>>
{
    /// <summary>
    /// Parameters arrive in a different order than the properties are declared, so callers must
    /// follow this signature rather than the property list; QueryOptions defaults to null.
    /// </summary>
    public SearchOrdersRequest(string term,
                               string discountId,
                               string planId,
                               string subscriptionId,
                               string userId,
                               PaymentGateway? paymentGateway,
                               OrderType? orderType,
                               PaymentStatus? status,
                               int pageNumber,
                               int recordsPerPage,
                               SortOrder sortOrder,
                               DateTime? fromDateTime,
                               DateTime? toDateTime,
                               QueryOptions options = null)
        : base(options)
    {
        Term = term;
        OrderType = orderType;
        DiscountId = discountId;
        PaymentGateway = paymentGateway;
        Status = status;
        RecordsPerPage = recordsPerPage;
        PageNumber = pageNumber;
        SortOrder = sortOrder;
        FromDateTime = fromDateTime;
        ToDateTime = toDateTime;
        PlanId = planId;
        UserId = userId;
        SubscriptionId = subscriptionId;
    }

    /// <summary>
    /// Nullable filters such as gateway, order type, status and the two dates let a caller leave
    /// them unset; the handler passes them to the repository as they are.
    /// </summary>
    public PaymentGateway? PaymentGateway { get; }

    public OrderType? OrderType { get; }

    public PaymentStatus? Status { get; }

    public SortOrder SortOrder { get; }

    /// <summary>
    /// Raw search text; the handler trims it and may swap an email for the matching user id before
    /// searching.
    /// </summary>
    public string Term { get; }

    public string PlanId { get; }

    public string SubscriptionId { get; }

    public string UserId { get; }

    public string DiscountId { get; }

    public int RecordsPerPage { get; }

    public int PageNumber { get; }

    public DateTime? FromDateTime { get; }

    public DateTime? ToDateTime { get; }
}
