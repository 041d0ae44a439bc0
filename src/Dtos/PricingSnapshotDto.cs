/*
 * Plan and discounted prices captured on an order, one-time and recurring, each nullable when
 * absent.
 */
namespace SeldeLia.DevKit.Payment.Dtos;

public class PricingSnapshotDto
{
    public decimal? PlanOneTimePrice { get; set; }
    public decimal? PlanRecurringPrice { get; set; }
    public decimal? DiscountedOneTimePrice { get; set; }
    public decimal? DiscountedRecurringPrice { get; set; }
}
