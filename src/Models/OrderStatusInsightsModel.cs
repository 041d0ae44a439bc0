/*
 * Holds how many orders share one PaymentStatus, as an insights row.
 */
using SeldeLia.DevKit.Payment.Domain;

namespace SeldeLia.DevKit.Payment.Models;

public class OrderStatusInsightsModel
{
    public PaymentStatus PaymentStatus { get; set; }
    public long Count { get; set; }
}
