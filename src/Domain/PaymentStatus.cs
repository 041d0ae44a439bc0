/*
 * Payment states numbered by declaration order, so Paid is 0, Unpaid 1 and Refunded 2; reordering
 * or inserting members changes those numbers.
 */
using SeldeLia.DevKit.Payment.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Payment.Domain;

public enum PaymentStatus
{
  [Display(Name = nameof(PaymentResource.PaymentStatus_Paid), ResourceType = typeof(PaymentResource))]
  Paid,

  [Display(Name = nameof(PaymentResource.PaymentStatus_Unpaid), ResourceType = typeof(PaymentResource))]
  Unpaid,

  [Display(Name = nameof(PaymentResource.PaymentStatus_Refunded), ResourceType = typeof(PaymentResource))]
  Refunded,
}
