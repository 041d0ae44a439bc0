/*
 * Carries the inputs for creating a subscription renewal order as a command. Each value comes in
 * through the primary constructor and is exposed as a get-only property, so the request cannot be
 * reassigned once built. Price, UserId, PlanId and SubscriptionId carry Required attributes whose
 * error text comes from the core resource, and Price and SubscriptionId take display names from
 * the payment resource.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Payment.Resources;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.CreateSubscriptionRenewalOrder;

internal class CreateSubscriptionRenewalOrderRequest(decimal price, string userId, string subscriptionId, string planId, PaymentGateway paymentGateway, Dictionary<string, string> attributes) : BaseCommand
{
    [Display(Name = nameof(PaymentResource.Order_Price), ResourceType = typeof(PaymentResource))]
    [Required(ErrorMessageResourceType = typeof(CoreResource), ErrorMessageResourceName = nameof(CoreResource.Required))]
    public decimal Price { get; } = price;
    
    [Required(ErrorMessageResourceType = typeof(CoreResource), ErrorMessageResourceName = nameof(CoreResource.Required))]
    public string UserId { get; } = userId;

    [Required(ErrorMessageResourceType = typeof(CoreResource), ErrorMessageResourceName = nameof(CoreResource.Required))]
    public string PlanId { get; } = planId;
    
    [Display(Name = nameof(PaymentResource.Order_SubscriptionId), ResourceType = typeof(PaymentResource))]
    [Required(ErrorMessageResourceType = typeof(CoreResource), ErrorMessageResourceName = nameof(CoreResource.Required))]
    public string SubscriptionId { get; } = subscriptionId;
    
    public PaymentGateway PaymentGateway { get; } = paymentGateway;
    
    /// <summary>
    /// Holds the same dictionary instance the caller passed in, so later changes the caller makes
    /// to it are visible through this property.
    /// </summary>
    public Dictionary<string, string> Attributes { get; } = attributes;
}
