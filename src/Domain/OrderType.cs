/*
 * Order kinds with explicit numbers 0 to 2, each given a localized display name from
 * PaymentResource through its Display attribute.
 */
using SeldeLia.DevKit.Payment.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Payment.Domain;

public enum OrderType
{
  [Display(Name = nameof(PaymentResource.OrderType_Subscription), ResourceType = typeof(PaymentResource))]
  Subscription = 0,

  [Display(Name = nameof(PaymentResource.OrderType_SubscriptionRenewal), ResourceType = typeof(PaymentResource))]
  SubscriptionRenewal = 1,

  [Display(Name = nameof(PaymentResource.OrderType_Product), ResourceType = typeof(PaymentResource))]
  Product = 2,
}
