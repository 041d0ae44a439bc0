/*
 * Carries a payment request naming an optional plan, the user's email, name and password, and the
 * gateway to pay through. Localized display names and Required messages come from the resource
 * classes.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Payment.Resources;

namespace SeldeLia.DevKit.Payment.Dtos;

public class PaymentRequestDto
{
    /// <summary>
    /// PlanId has no Required check, so a request without a plan passes validation.
    /// </summary>
    [Display(Name = nameof(PaymentResource.Order_PlanId), ResourceType = typeof(PaymentResource))]
    public string? PlanId { get; set; }

    /// <summary>
    /// The required modifier makes object initializers set the value at compile time. [Required]
    /// also rejects null, empty or whitespace strings when the model is validated.
    /// </summary>
    [Display(Name = nameof(PaymentResource.UserEmail), ResourceType = typeof(PaymentResource))]
    [Required(
        ErrorMessageResourceName = nameof(CoreResource.Required),
        ErrorMessageResourceType = typeof(CoreResource))
    ]
    public required string UserEmail { get; set; }

    [Display(Name = nameof(PaymentResource.UserName), ResourceType = typeof(PaymentResource))]
    [Required(
        ErrorMessageResourceName = nameof(CoreResource.Required),
        ErrorMessageResourceType = typeof(CoreResource))
    ]
    public required string UserName { get; set; }

    [Display(Name = nameof(PaymentResource.UserPassword), ResourceType = typeof(PaymentResource))]
    [Required(
        ErrorMessageResourceName = nameof(CoreResource.Required),
        ErrorMessageResourceType = typeof(CoreResource))
    ]
    [DataType(DataType.Password)]
    [DoNotLog]
    public required string UserPassword { get; set; }

    /// <summary>
    /// With no Required check, an unset gateway holds the enum's default value.
    /// </summary>
    [Display(Name = nameof(PaymentResource.Order_PaymentGateway), ResourceType = typeof(PaymentResource))]
    public PaymentGateway PaymentGateway { get; set; }
}
