/*
 * Answers an order search in three steps: it resolves the search term, fetches one page of
 * matching orders plus the total match count, and enriches each order's DTO with plan, discount
 * and user details from accessor services. The same term and filters go to both SearchAsync and
 * CountAsync, but only the search gets paging and sort. As a result, TotalRecords counts every
 * match rather than just the page. Enrichment runs one awaited lookup at a time, three per order,
 * in the order the repository returned the orders.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SeldeLia.DevKit.Application.Queries;
using AutoMapper;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Dtos;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.SearchOrders;

internal class SearchOrdersUseCase : BaseQueryHandler, MediatR.IRequestHandler<SearchOrdersRequest, SearchOutputDto<GetOrderDto>>
{
    private readonly IOrderRepository _orderRepository;
    private readonly IPlanAccessorService _planAccessorService;
    private readonly IUserAccessorService _userAccessorService;
    private readonly IDiscountAccessorService _discountAccessorService;

    public SearchOrdersUseCase(IOrderRepository orderRepository,
                               IMapper mapper,
                               ILogger<SearchOrdersUseCase> logger,
                               IUserAccessorService userAccessorService,
                               IPlanAccessorService planAccessorService,
                               IDiscountAccessorService discountAccessorService) : base(mapper, logger)
    {
        _orderRepository = orderRepository;
        _userAccessorService = userAccessorService;
        _planAccessorService = planAccessorService;
        _discountAccessorService = discountAccessorService;
    }

    public async Task<SearchOutputDto<GetOrderDto>> Handle(SearchOrdersRequest request, CancellationToken cancellationToken)
    {
        var ordersDto = new List<GetOrderDto>();

        // Resolving the term first means both repository calls see the same value; for example, an
        // email that maps to a user id makes both calls search by that id.
        var term = await ReplaceSearchedUserEmailWithUserId(request.Term);
        
        var orders = await _orderRepository.SearchAsync(term,
                                                        request.DiscountId,
                                                        request.PlanId,
                                                        request.SubscriptionId,
                                                        request.UserId,
                                                        request.PaymentGateway,
                                                        request.OrderType,
                                                        request.Status,
                                                        request.PageNumber,
                                                        request.RecordsPerPage,
                                                        request.SortOrder,
                                                        request.FromDateTime,
                                                        request.ToDateTime);

        var totalRecords = await _orderRepository.CountAsync(term,
                                                             request.DiscountId,
                                                             request.PlanId,
                                                             request.SubscriptionId,
                                                             request.UserId,
                                                             request.PaymentGateway,
                                                             request.OrderType,
                                                             request.Status,
                                                             request.FromDateTime,
                                                             request.ToDateTime);

        // Each order is mapped before enrichment because the lookups read PlanId, DiscountId and
        // UserId from the DTO and write display fields back onto it.
        foreach (var order in orders)
        {
            var orderDto = _mapper.Map<GetOrderDto>(order);

            await GetPlanInfo(orderDto);
            await GetDiscountInfo(orderDto);
            await GetUserInfo(orderDto);

            ordersDto.Add(orderDto);
        }

        return new SearchOutputDto<GetOrderDto>
        {
            TotalRecords = totalRecords,
            Items = ordersDto
        };
    }

    /// <summary>
    /// Plan lookups ask for cached results; on a failed result the plan display and system names
    /// stay as the mapper left them.
    /// </summary>
    private async Task GetPlanInfo(GetOrderDto orderDto)
    {
        var plan = await _planAccessorService.GetPlanById(orderDto.PlanId, new QueryOptions(withCache: true));

        if (plan.IsSuccess)
        {
            orderDto.PlanDisplayName = plan.Value.DisplayName;
            orderDto.PlanSystemName = plan.Value.SystemName;
        }
    }

    private async Task GetDiscountInfo(GetOrderDto orderDto)
    {
        // Orders without a discount id skip the lookup, so DiscountName keeps its mapped value.
        if (StringExtensions.IsNullOrEmptyOrWhiteSpace(orderDto.DiscountId))
            return;

        orderDto.DiscountName = await _discountAccessorService.GetDiscountNameById(orderDto.DiscountId);
    }

    private async Task GetUserInfo(GetOrderDto orderDto)
    {
        // Whatever the accessor returns is stored, with no check on the result.
        orderDto.UserEmail = await _userAccessorService.GetEmailByUserIdIfExists(orderDto.UserId);
    }

    private async Task<string> ReplaceSearchedUserEmailWithUserId(string term)
    {
        if (StringExtensions.IsNullOrEmptyOrWhiteSpace(term))
            return string.Empty;

        term = term.Trim();

        if (InputValidator.IsValidEmail(term))
        {
            var userId = await _userAccessorService.GetUserIdByEmailIfExists(term);

            if (!StringExtensions.IsNullOrEmptyOrWhiteSpace(userId))
                term = userId;
        }

        return term;
    }
}
