/*
 * Order counts per day for one order type, with one data point per date.
 */
using SeldeLia.DevKit.Payment.Domain;

namespace SeldeLia.DevKit.Payment.Dtos;

public class GetOrderTypeInsightsByDayDto
{
    public GetOrderTypeInsightsByDayDto() => Data = new();

    public OrderType OrderType { get; set; }
    public List<OrderTypeInsightsByDayDataPointsDto> Data { get; set; }
}

public class OrderTypeInsightsByDayDataPointsDto
{
    /// <summary>
    /// The date travels as a string rather than a DateTime.
    /// </summary>
    public string Date { get; set; }
    public long Count { get; set; }
}
