/*
 * One row of order counts grouped by payment status.
 */
using SeldeLia.DevKit.Payment.Domain;

namespace SeldeLia.DevKit.Payment.Dtos;

public class GetOrderStatusInsightsDto
{
    public PaymentStatus PaymentStatus { get; set; }
    public long Count { get; set; }
}
