/*
 * Two outcomes: Completed, which is 0, or RedirectRequired, which is 1.
 */
namespace SeldeLia.DevKit.Payment.Dtos;

public enum PaymentState
{
  Completed,
  RedirectRequired
}
