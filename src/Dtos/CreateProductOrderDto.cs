/*
 * Carries the input for creating a product order: price, user, plan, optional discount, gateway,
 * extra attributes, and the plan and discounted prices in force at creation. Price, UserId and
 * PlanId have Required checks whose messages come from CoreResource. Price takes its display label
 * from PaymentResource.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Payment.Resources;

namespace SeldeLia.DevKit.Payment.Dtos;

public class CreateProductOrderDto
{
    /// <summary>
    /// Attributes starts as an empty dictionary, so callers can add entries without a null check.
    /// </summary>
    public CreateProductOrderDto() => Attributes = new();

    [Display(Name = nameof(PaymentResource.Order_Price), ResourceType = typeof(PaymentResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public decimal Price { get; set; }

    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string UserId { get; set; } = null!;

    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string PlanId { get; set; } = null!;
    public string? DiscountId { get; set; }
    public Dictionary<string, string> Attributes { get; set; }
    public PaymentGateway PaymentGateway { get; set; }
    public decimal? PlanOneTimePrice { get; set; }
    public decimal? PlanRecurringPrice { get; set; }
    public decimal? DiscountedOneTimePrice { get; set; }
    public decimal? DiscountedRecurringPrice { get; set; }
}
