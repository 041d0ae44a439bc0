/*
 * Holds optional search filters for orders, and a date range for insights queries.
 */
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Payment.Domain;

namespace SeldeLia.DevKit.Payment.Dtos;

public class SearchInsightsInputDto
{
    public SearchInsightsInputDto()
    {
        // By default the range runs from local midnight ten days back to the last tick before
        // tomorrow, so today is fully included. From is today minus 10 days at 00:00, and To is
        // today at 23:59:59.9999999.
        var today = DateTime.Today;

        FromDateTime = today.AddDays(-10);
        ToDateTime = today.AddDays(1).AddTicks(-1);
    }

    public DateTime FromDateTime { get; set; }
    public DateTime ToDateTime { get; set; }
}

public class SearchOrdersInputDto : SearchInputDto
{
    public PaymentGateway? PaymentGateway { get; set; }
    public OrderType? OrderType { get; set; }
    public PaymentStatus? Status { get; set; }
    public string? PlanId { get; set; }
    public string? UserId { get; set; }
    public string? DiscountId { get; set; }
    public string? SubscriptionId { get; set; }
}
