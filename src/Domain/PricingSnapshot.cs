/*
 * Value object carrying four nullable prices, plan and discounted, each split into one-time and
 * recurring. Both factories only forward to the public constructor, and CreateDefault sets every
 * price to null.
 */
using SeldeLia.DevKit.Domain.ValueObjects;

namespace SeldeLia.DevKit.Payment.Domain;

public record PricingSnapshot : BaseValueObject
{
  /// <summary>
  /// Plan prices are fixed at construction by their private setters.
  /// </summary>
  public decimal? PlanOneTimePrice {get;private set;}
  public decimal? PlanRecurringPrice { get; private set; }
  /// <summary>
  /// Discounted prices have public setters, unlike the plan prices, so they can change after
  /// construction.
  /// </summary>
  public decimal? DiscountedOneTimePrice { get; set; }
  public decimal? DiscountedRecurringPrice { get; set; }

  public PricingSnapshot(decimal? planOneTimePrice, decimal? planRecurringPrice, decimal? discountedOneTimePrice, decimal? discountedRecurringPrice)
  {
    PlanOneTimePrice = planOneTimePrice;
    PlanRecurringPrice = planRecurringPrice;
    DiscountedOneTimePrice = discountedOneTimePrice;
    DiscountedRecurringPrice = discountedRecurringPrice;
  }

  public static PricingSnapshot CreateDefault()
  {
    return new PricingSnapshot(null, null, null, null);
  }

  public static PricingSnapshot Create(decimal? planOneTimePrice, decimal? planRecurringPrice, decimal? discountedOneTimePrice, decimal? discountedRecurringPrice)
  {
    return new PricingSnapshot(planOneTimePrice, planRecurringPrice, discountedOneTimePrice, discountedRecurringPrice);
  }

  protected override void CheckPolicies()
  {
  }
}
