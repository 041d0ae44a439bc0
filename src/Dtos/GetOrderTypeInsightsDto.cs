/*
 * One row of order counts grouped by order type.
 */
using SeldeLia.DevKit.Payment.Domain;

namespace SeldeLia.DevKit.Payment.Dtos;

public class GetOrderTypeInsightsDto
{
    public OrderType OrderType { get; set; }
    public long Count { get; set; }
}
