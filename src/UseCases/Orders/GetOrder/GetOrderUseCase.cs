/*
 * Loads one order by id and returns it as a DTO enriched with data from other services. When the
 * repository has no such order, the handler throws the payment not-found exception. Otherwise it
 * maps the entity and then awaits three helpers in turn, which fill in plan names, the discount
 * name and the user's email, each writing into the same DTO. A failed plan lookup or a blank
 * discount id leaves those fields as the mapper set them.
 */
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Dtos;
using SeldeLia.DevKit.Payment.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetOrder;

internal class GetOrderUseCase : BaseQueryHandler, IRequestHandler<GetOrderRequest, GetOrderDto>
{
    private readonly IOrderRepository _orderRepository;
    private readonly IPlanAccessorService _planAccessorService;
    private readonly IDiscountAccessorService _discountAccessorService;
    private readonly IUserAccessorService _userAccessorService;

    public GetOrderUseCase(IMapper mapper, IOrderRepository orderRepository, ILogger<GetOrderUseCase> logger, IPlanAccessorService planAccessorService, IUserAccessorService userAccessorService, IDiscountAccessorService discountAccessorService) : base(mapper, logger)
    {
        _orderRepository = orderRepository;
        _planAccessorService = planAccessorService;
        _userAccessorService = userAccessorService;
        _discountAccessorService = discountAccessorService;
    }

    public async Task<GetOrderDto> Handle(GetOrderRequest request, CancellationToken cancellationToken)
    {
        var entity = await _orderRepository.GetByIdAsync(request.Id);
        if (entity is null)
        {
            throw PaymentExceptions.OrderNotFound(request.Id);
        }

        var orderDto = _mapper.Map<GetOrderDto>(entity);
        await GetPlanInfo(orderDto);
        await GetDiscountInfo(orderDto);
        await GetUserInfo(orderDto);
        return orderDto;
    }
    
    /// <summary>
    /// Copies the display and system names only when the plan lookup succeeds. On failure it
    /// returns quietly, so the order is still returned without plan names.
    /// </summary>
    private async Task GetPlanInfo(GetOrderDto orderDto)
    {
        var planResult = await _planAccessorService.GetPlanById(orderDto.PlanId);
        if (!planResult.IsSuccess)
        {
            return;
        }
        
        orderDto.PlanDisplayName = planResult.Value.DisplayName;
        orderDto.PlanSystemName = planResult.Value.SystemName;
    }
    
    private async Task GetDiscountInfo(GetOrderDto orderDto)
    {
        // A null, empty or whitespace discount id means no discount applies. In that case the
        // discount accessor is not called and DiscountName stays as mapped.
        if (orderDto.DiscountId.IsNullOrEmptyOrWhiteSpace())
        {
            return;
        }
        
        orderDto.DiscountName = await _discountAccessorService.GetDiscountNameById(orderDto.DiscountId!);
    }
    
    private async Task GetUserInfo(GetOrderDto orderDto)
    {
        orderDto.UserEmail = await _userAccessorService.GetEmailByUserIdIfExists(orderDto.UserId);
    }
}
