/*
 * Answers paid-order counts by discount, plan, subscription or user through the shared
 * IOrderAccessorService contract. Each method forwards its id straight to the matching repository
 * query and adds no checks or state, so null or empty ids reach the repository unchanged.
 */
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Payment.Domain;

namespace SeldeLia.DevKit.Payment.Infrastructure;

internal class OrderAccessorService(IOrderRepository orderRepository) : IOrderAccessorService
{
    public async Task<long> PaidOrdersCountByDiscountId(string discountId) =>
        await orderRepository.PaidOrdersCountByDiscountId(discountId);

    public async Task<long> PaidOrdersCountByPlanId(string planId) =>
        await orderRepository.PaidOrdersCountByPlanId(planId);

    public async Task<long> PaidOrdersCountBySubscriptionId(string subscriptionId) =>
        await orderRepository.PaidOrdersCountBySubscriptionId(subscriptionId);

    public async Task<long> PaidOrdersCountByUserId(string userId) =>
        await orderRepository.PaidOrdersCountByUserId(userId);
}
