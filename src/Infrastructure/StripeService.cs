using System.Collections.Generic;
using System.Threading.Tasks;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Models;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Dtos;
using SeldeLia.DevKit.Payment.Models;
using SeldeLia.DevKit.Payment.Resources;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Stripe;
using Stripe.Checkout;
using Math = System.Math;

namespace SeldeLia.DevKit.Payment.Infrastructure;

/// <summary>
///     Service for integrating with the Stripe payment gateway to handle payment processing.
/// </summary>
internal class StripeService
{
    private readonly IEncryptionService _encryptionService;
    private readonly ILogger<StripeService> _logger;
    private readonly IStringLocalizer<PaymentResource> _localizer;

    private readonly ISettingAccessorService _settingAccessorService;
    protected readonly ApplicationSettings _applicationSettings;

    /// <summary>
    ///     Initializes a new instance of the <see cref="StripeService" /> class with the specified dependencies.
    /// </summary>
    /// <param name="settingAccessorService">The service for accessing application settings.</param>
    /// <param name="logger">The logger instance for logging operations and errors.</param>
    /// <param name="localizer">String localizer for translatable resources.</param>
    /// <param name="applicationSettings">The service for retrieving application settings.</param>
    /// <param name="encryptionService">Interface for encryption services.</param>
    public StripeService(
        ISettingAccessorService settingAccessorService,
        ILogger<StripeService> logger,
        IStringLocalizer<PaymentResource> localizer,
        ApplicationSettings applicationSettings,
        IEncryptionService encryptionService)
    {
        _applicationSettings = applicationSettings;
        _settingAccessorService = settingAccessorService;
        _encryptionService = encryptionService;
        _logger = logger;
        _localizer = localizer;
    }

    /// <summary>
    ///     Creates a checkout session for the specified order, amount, and customer email using Stripe's payment gateway.
    /// </summary>
    /// <param name="orderId">The order identifier.</param>
    /// <param name="amount">The amount to be charged.</param>
    /// <param name="customerEmail">The customer's email address.</param>
    /// <param name="planSystemName">The name of the plan system.</param>
    /// <returns>
    ///     A task that resolves to a result containing the Stripe checkout session details if successful, or a failure
    ///     with a localized error message if creation fails.
    /// </returns>
    public async Task<Result<StripeCheckoutSessionModel>> CreateCheckoutSession(string orderId, decimal amount,
        string customerEmail, string planSystemName)
    {
        try
        {
            var client = CreateStripeClient();
            var customerService = new CustomerService(client);
            var customer = await customerService.CreateAsync(new CustomerCreateOptions
            {
                Email = customerEmail,
                Metadata = new Dictionary<string, string>
                {
                    { "OrderId", orderId }
                }
            });
            _logger.LogInformation("Created Stripe customer for order {OrderId}: {Customer}", orderId,
                Serializer.Serialize(customer));
            
            var currency = _settingAccessorService.Settings.Payment.Currency;
            var newAmount = currency.DecimalDigits == 0
                ? (long)amount
                : (long)(amount * (decimal)Math.Pow(10, currency.DecimalDigits));
            var options = new SessionCreateOptions
            {
                PaymentMethodTypes = new List<string>
                {
                    "card"
                },
                Customer = customer.Id,
                LineItems = new List<SessionLineItemOptions>
                {
                    new()
                    {
                        PriceData = new SessionLineItemPriceDataOptions
                        {
                            Currency = currency.Code.ToLower(),
                            ProductData = new SessionLineItemPriceDataProductDataOptions
                            {
                                Name = planSystemName
                            },
                            UnitAmount = newAmount
                        },
                        Quantity = 1
                    }
                },
                Mode = "payment",
                SuccessUrl = $"{_applicationSettings.Default.Url.AddRelativeUrl(_settingAccessorService.Settings.Payment.SuccessUrl)}/{{CHECKOUT_SESSION_ID}}",
                CancelUrl = _applicationSettings.Default.Url.AddRelativeUrl(_settingAccessorService.Settings.Payment.CancelUrl),
                Metadata = new Dictionary<string, string>
                {
                    { "OrderId", orderId }
                },
                PaymentIntentData = new SessionPaymentIntentDataOptions
                {
                    SetupFutureUsage = "off_session"
                }
            };

            var service = new SessionService(client);
            var session = await service.CreateAsync(options);

            _logger.LogInformation("Created Stripe session for order {OrderId}: {Session}", orderId,
                Serializer.Serialize(session));
            return Result.Success(new StripeCheckoutSessionModel
                {
                    RedirectUrl = session.Url,
                    SessionId = session.Id
                },
                "");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create Stripe checkout session for order {OrderId}", orderId);
            return Result.Failure<StripeCheckoutSessionModel>(_localizer[PaymentResource.CreateCheckoutSession_Failed],
                "");
        }
    }

    /// <summary>
    ///     Charges a customer for a subscription renewal using their saved payment method.
    /// </summary>
    /// <param name="customerId">The ID of the customer in Stripe</param>
    /// <param name="amount">The amount to charge</param>
    /// <param name="orderId">An identifier for the order/subscription this charge is for</param>
    /// <returns>The result of the charge attempt</returns>
    public async Task<Result<StripeChargeResult>> ChargeCustomerForRenewal(string customerId, decimal amount, string orderId)
    {

        try
        {
            var client = CreateStripeClient();

            // 1. Get the customer's saved card payment methods
            var paymentMethodService = new PaymentMethodService(client);
            var paymentMethods = await paymentMethodService.ListAsync(new PaymentMethodListOptions
            {
                Customer = customerId,
                Type = "card"
            });

            if (paymentMethods.Data.Count == 0)
                throw new StripeException("No payment methods found for the customer.");
            // 2. Create a payment intent without a checkout session
            var currency = _settingAccessorService.Settings.Payment.Currency;
            var newAmount = currency.DecimalDigits == 0
                ? (long)amount
                : (long)(amount * (decimal)Math.Pow(10, currency.DecimalDigits));

            var paymentIntentOptions = new PaymentIntentCreateOptions
            {
                Amount = newAmount,
                Currency = currency.Code.ToLower(),
                Customer = customerId,
                PaymentMethod = paymentMethods.Data[0].Id,
                OffSession = true,
                Confirm = true,
                Metadata = new Dictionary<string, string>
                {
                    { "OrderId", orderId }
                }
            };

            var paymentIntentService = new PaymentIntentService(client);
            var paymentIntent = await paymentIntentService.CreateAsync(paymentIntentOptions);

            _logger.LogInformation("Created Stripe payment intent for order {OrderId}: {PaymentIntent}", orderId,
                paymentIntent.Id);

            // 3. Retrieve the charge of the payment intent
            var chargeService = new ChargeService(client);
            var charge = await chargeService.GetAsync(paymentIntent.LatestChargeId);

            _logger.LogInformation("Received Stripe charge data for order {OrderId}: {Charge}", orderId,
                Serializer.Serialize(charge));

            // Check if the charge was successful
            if (charge.Status != "succeeded")
            {
                _logger.LogError("charge user using Stripe was not successful for subscription renewal with OrderId= {OrderId}", orderId);
                return Result.Failure<StripeChargeResult>(_localizer[PaymentResource.ChargeCustomerForRenewal_Failed], "");
            }

            // Return success result with details
            return Result.Success<StripeChargeResult>(new StripeChargeResult
            {
                ChargeId = charge.Id,
                Amount = charge.Amount,
                Currency = charge.Currency,
                Status = charge.Status,
                OrderId = orderId,
                Created = charge.Created,
                TransactionId = paymentIntent.Id
            }, "");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to charge user using Stripe for subscription renewal with OrderId= {OrderId}", orderId);
            return Result.Failure<StripeChargeResult>(_localizer[PaymentResource.ChargeCustomerForRenewal_Failed], "");
        }
    }

    /// <summary>
    ///     Verifies the result of a Stripe payment using the session ID.
    /// </summary>
    /// <param name="sessionId">The session identifier provided by Stripe.</param>
    /// <returns>
    ///     A task that resolves to a result dto containing the Stripe payment verification details if successful, or a
    ///     failure with a localized error message if verification fails.
    /// </returns>
    public async Task<Result<PaymentVerificationResultDto>> VerifyPayment(string sessionId)
    {
        try
        {
            var service = new SessionService(CreateStripeClient());
            var session = await service.GetAsync(sessionId);

            if (session == null)
            {
                _logger.LogError(
                    "Failed to verify the Stripe payment because the session was null for sessionId {SessionId}",
                    sessionId);
                return Result.Failure<PaymentVerificationResultDto>(_localizer[PaymentResource.VerifyPayment_Failed], "");
            }

            _logger.LogInformation("Received Stripe payment session: {Session}", Serializer.Serialize(session));

            var isSuccess = session.PaymentStatus == "paid" && session.Status == "complete";
            session.Metadata.TryGetValue("OrderId", out var orderId);
            orderId ??= "";
            if (!isSuccess)
            {
                _logger.LogError(
                    "Stripe payment was not successfully verified for sessionId {SessionId} and orderId {OrderId}",
                    sessionId, orderId);
                return Result.Failure<PaymentVerificationResultDto>(_localizer[PaymentResource.VerifyPayment_Failed], "");
            }

            return Result.Success(new PaymentVerificationResultDto
            {
                OrderId = orderId,
                TransactionId = session.PaymentIntentId,
                CustomerId = session.CustomerId
            },"");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to verify the Stripe payment for sessionId {SessionId}", sessionId);
            return Result.Failure<PaymentVerificationResultDto>(_localizer[PaymentResource.VerifyPayment_Failed], "");
        }
    }

    /// <summary>
    ///     Retrieves the Stripe API key from the application settings.
    /// </summary>
    /// <returns>The Stripe API key.</returns>
    private string GetStripeApiKey()
    {
        var apiKey = _settingAccessorService.Settings.Payment.Stripe.SecretKey;
        return _encryptionService.DecryptText(apiKey);
    }

    private StripeClient CreateStripeClient()
    {
        return new StripeClient(GetStripeApiKey());
    }
}
