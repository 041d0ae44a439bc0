/*
 * Payment entry points: a one-time payment from a request DTO, auto and manual renewals by
 * subscription id, and verification by session id.
 */
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Dtos;
using SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways;

namespace SeldeLia.DevKit.Payment.Services.Payment;

public interface IPaymentOrchestrator
{
  /// <summary>
  /// customOrderAttributes is optional here and on both renewal methods, defaulting to null.
  /// </summary>
  Task<Result<PaymentResultDto>> ProcessOneTimePayment(PaymentRequestDto input, Dictionary<string, string> customOrderAttributes = null);

  Task<Result<PaymentResultDto>> ProcessAutoRenewalPayment(string subscriptionId,  Dictionary<string, string> customOrderAttributes = null);

  Task<Result<PaymentResultDto>> ProcessManualRenewalPayment(string subscriptionId, PaymentGateway? paymentGateway = null, Dictionary<string, string> customOrderAttributes = null);

  Task<Result<PaymentVerificationModel>> VerifyPayment(string sessionId);
}
