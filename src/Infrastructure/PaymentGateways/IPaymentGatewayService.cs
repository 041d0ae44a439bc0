using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways;

public interface IPaymentGatewayService 
{
  /// <summary>
  /// Creates a checkout session with the specified amount, customer email, and plan system name.
  /// </summary>
  /// <param name="orderId">The order ID.</param>
  /// <param name="amount">The amount of the checkout session.</param>
  /// <param name="customerEmail">The email of the customer.</param>
  /// <param name="planSystemName">The system name of the plan.</param>
  /// <returns>A task that represents the asynchronous operation. The task result contains the created checkout session.</returns>
  Task<Result<CheckoutSessionModel>> CreateCheckoutSession(string orderId, decimal amount, string customerEmail, string planSystemName);

  /// <summary>
  /// Verifies the payment for a given session ID.
  /// </summary>
  /// <param name="sessionId">The ID of the session.</param>
  /// <returns>A task representing the verification result, which contains a PaymentVerificationModel object.</returns>
  Task<Result<PaymentVerificationModel>> VerifyPayment(string sessionId);

  /// <summary>
  /// Charges a customer for a renewal payment.
  /// </summary>
  /// <param name="customerId">Stripe CustomerId or Paypal email</param>
  /// <param name="amount">The amount to be charged.</param>
  /// <param name="orderId">The ID of the order.</param>
  /// <returns>A task representing the asynchronous operation.</returns>
  Task<Result<ChargeResult>> ChargeCustomerForRenewal(string customerId, decimal amount, string orderId);
}
