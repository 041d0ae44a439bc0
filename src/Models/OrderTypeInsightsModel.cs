/*
 * Holds how many orders share one OrderType, as an insights row.
 */
using SeldeLia.DevKit.Payment.Domain;

namespace SeldeLia.DevKit.Payment.Models;

public class OrderTypeInsightsModel
{
    public OrderType OrderType { get; set; }
    public long Count { get; set; }
}
