/*
 * Talks to Stripe for the payment gateway contract: it opens hosted Checkout sessions for new
 * orders, charges a saved card off-session for renewals, and checks finished sessions. Each call
 * builds a new StripeClient from the decrypted secret key and the API base in settings. It turns
 * the decimal amount into minor currency units, tags Stripe objects with the order id in metadata,
 * and logs the serialized Stripe replies. VerifyPayment returns the session's customer id, the
 * kind of id ChargeCustomerForRenewal takes to find the saved card. Exceptions are caught and
 * returned as failure results with localized messages.
 */
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Resources;
using SeldeLia.DevKit.Application.Services;
using Microsoft.Extensions.Localization;
using Stripe;
using SeldeLia.DevKit.Contracts.Services;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Contracts.Models;
using Stripe.Checkout;
using SeldeLia.DevKit.Core.Extensions;

namespace SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways.Stripe;

internal class StripeService : IPaymentGatewayService
{
    private readonly ILogger<StripeService> _logger;
    private readonly IStringLocalizer<PaymentResource> _localizer;
    private readonly ISettingAccessorService _settingAccessorService;
    private readonly IEncryptionService _encryptionService;
    /// <summary>
    /// Supplies the site's base URL, onto which the configured success and cancel paths are joined.
    /// </summary>
    protected readonly ApplicationSettings _applicationSettings;

    public StripeService(ISettingAccessorService settingAccessorService, ILogger<StripeService> logger,
        IStringLocalizer<PaymentResource> localizer, ApplicationSettings applicationSettings,
        IEncryptionService encryptionService)
    {
        _applicationSettings = applicationSettings;
        _settingAccessorService = settingAccessorService;
        _encryptionService = encryptionService;
        _logger = logger;
        _localizer = localizer;
    }

    /// <summary>
    /// Creates a customer, then a payment-mode session with a single line item priced inline at
    /// amount. Returns the session URL for the redirect plus the session id.
    /// </summary>
    public async Task<Result<CheckoutSessionModel>> CreateCheckoutSession(string orderId, decimal amount,
        string customerEmail, string planSystemName)
    {
        try
        {
            var stripeClient = CreateStripeClient();

            // A new Stripe customer is made on each call, with no lookup by email; its metadata
            // keeps the order id.
            var customerOptions = new CustomerCreateOptions
            {
                Email = customerEmail,
                Metadata = new Dictionary<string, string> { { "OrderId", orderId } }
            };

            var customerService = new CustomerService(stripeClient);
            var customer = await customerService.CreateAsync(customerOptions);

            _logger.LogInformation("Created Stripe customer for order {OrderId}: {Customer}", orderId,
                Serializer.Serialize(customer));

            var currency = _settingAccessorService.Settings.Payment.Currency;
            // Stripe takes integer minor units. With 2 decimal digits, 19.99 becomes 1999; the
            // cast to long truncates extra precision, so 19.995 also gives 1999. With 0 digits,
            // 500 stays 500.
            var unitAmount = currency.DecimalDigits == 0
                ? (long)amount
                : (long)(amount * (decimal)Math.Pow(10, currency.DecimalDigits));

            var sessionOptions = new SessionCreateOptions
            {
                PaymentMethodTypes = new List<string> { "card" },
                Customer = customer.Id,
                LineItems = new List<SessionLineItemOptions>
                {
                    new()
                    {
                        // Quantity is 1, so the session total equals unitAmount; the product is
                        // named after the plan's system name.
                        PriceData = new SessionLineItemPriceDataOptions
                        {
                            Currency = currency.Code.ToLower(),
                            ProductData = new SessionLineItemPriceDataProductDataOptions { Name = planSystemName },
                            UnitAmount = unitAmount
                        },
                        Quantity = 1
                    }
                },
                Mode = "payment",
                SuccessUrl = _applicationSettings.Default.Url.AddRelativeUrl(_settingAccessorService.Settings.Payment.SuccessUrl) + "/{CHECKOUT_SESSION_ID}",
                CancelUrl = _applicationSettings.Default.Url.AddRelativeUrl(_settingAccessorService.Settings.Payment.CancelUrl),
                Metadata = new Dictionary<string, string> { { "OrderId", orderId } },
                PaymentIntentData = new SessionPaymentIntentDataOptions { SetupFutureUsage = "off_session" }
            };

            var sessionService = new SessionService(stripeClient);
            var session = await sessionService.CreateAsync(sessionOptions);

            _logger.LogInformation("Created Stripe session for order {OrderId}: {Session}", orderId,
                Serializer.Serialize(session));

            return Result.Success(new CheckoutSessionModel { RedirectUrl = session.Url, SessionId = session.Id });
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to create Stripe checkout session for order {OrderId}", orderId);
            // Any error, from Stripe or otherwise, ends here. The caller only gets the localized
            // message, and the details stay in the log.
            return Result.Failure<CheckoutSessionModel>(_localizer[nameof(PaymentResource.CreateCheckoutSession_Failed)]);
        }
    }

    /// <summary>
    /// Charges the customer's first saved card with a payment intent confirmed at once off-session.
    /// It then reads the intent's latest charge and succeeds only if that charge succeeded.
    /// </summary>
    public async Task<Result<ChargeResult>> ChargeCustomerForRenewal(string customerId, decimal amount, string orderId)
    {
        try
        {
            var stripeClient = CreateStripeClient();

            var service = new PaymentMethodService(stripeClient);
            var paymentMethods = await service.ListAsync(new PaymentMethodListOptions
            {
                Customer = customerId,
                Type = "card"
            });

            if (paymentMethods.Data.Count == 0)
            {
                // Thrown here so the catch below logs it and returns the same failure as any other
                // error.
                throw new StripeException("No payment methods found for the customer.");
            }

            var currency = _settingAccessorService.Settings.Payment.Currency;
            // Same minor-unit conversion as the checkout session.
            var unitAmount = currency.DecimalDigits == 0
                ? (long)amount
                : (long)(amount * (decimal)Math.Pow(10, currency.DecimalDigits));

            var paymentIntentOptions = new PaymentIntentCreateOptions
            {
                Amount = unitAmount,
                Currency = currency.Code.ToLower(),
                Customer = customerId,
                PaymentMethod = paymentMethods.Data[0].Id,
                OffSession = true,
                Confirm = true,
                Metadata = new Dictionary<string, string> { { "OrderId", orderId } }
            };

            var paymentIntentService = new PaymentIntentService(stripeClient);
            var paymentIntent = await paymentIntentService.CreateAsync(paymentIntentOptions);

            _logger.LogInformation("Created Stripe payment intent for order {OrderId}: {PaymentIntent}", orderId,
                Serializer.Serialize(paymentIntent));

            var chargeService = new ChargeService(stripeClient);
            // LatestChargeId points at the charge just made; fetching it gives its status, amount,
            // currency and creation time.
            var charge = await chargeService.GetAsync(paymentIntent.LatestChargeId);

            _logger.LogInformation("Received Stripe charge data for order {OrderId}: {Charge}",
                orderId, Serializer.Serialize(charge));

            // Any status other than succeeded, such as pending or failed, counts as a failure.
            if (charge.Status != "succeeded")
            {
                _logger.LogError("charge user using Stripe was not successful for subscription renewal with OrderId= {OrderId}", orderId);
                return Result.Failure<ChargeResult>(_localizer[nameof(PaymentResource.ChargeCustomerForRenewal_Failed)]);
            }

            // Amount is the charge's own integer minor-unit amount, not the decimal passed in.
            // TransactionId is the payment intent id, distinct from ChargeId.
            return Result.Success(new ChargeResult
            {
                ChargeId = charge.Id,
                Amount = charge.Amount,
                Currency = charge.Currency,
                Status = charge.Status,
                OrderId = orderId,
                Created = charge.Created,
                TransactionId = paymentIntent.Id
            });
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to charge user using Stripe for subscription renewal with OrderId= {OrderId}", orderId);
            return Result.Failure<ChargeResult>(_localizer[nameof(PaymentResource.ChargeCustomerForRenewal_Failed)]);
        }
    }

    /// <summary>
    /// Fetches the Checkout session by id and treats it as paid only when its payment status is
    /// paid and its status is complete.
    /// </summary>
    public async Task<Result<PaymentVerificationModel>> VerifyPayment(string sessionId)
    {
        try
        {
            var service = new SessionService(CreateStripeClient());

            var session = await service.GetAsync(sessionId);

            if (session is null)
            {
                _logger.LogError("Failed to verify the Stripe payment because the session was null for sessionId {SessionId}", sessionId);
                return Result.Failure<PaymentVerificationModel>(_localizer[nameof(PaymentResource.VerifyPayment_Failed)]);
            }

            _logger.LogInformation("Received Stripe payment session: {Session}", Serializer.Serialize(session));

            var isPaymentVerified = session.PaymentStatus == "paid" && session.Status == "complete";

            // A missing OrderId metadata entry becomes an empty string, so the logs and the
            // returned model never carry null.
            session.Metadata.TryGetValue("OrderId", out var orderId);
            orderId ??= string.Empty;

            if (!isPaymentVerified)
            {
                _logger.LogError("Stripe payment was not successfully verified for sessionId {SessionId} and orderId {OrderId}", sessionId, orderId);
                return Result.Failure<PaymentVerificationModel>(_localizer[nameof(PaymentResource.VerifyPayment_Failed)]);
            }

            // TransactionId is the payment intent id, matching the id that renewals return as
            // TransactionId.
            return Result.Success(new PaymentVerificationModel
            {
                OrderId = orderId, TransactionId = session.PaymentIntentId, CustomerId = session.CustomerId
            });
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to verify the Stripe payment for sessionId {SessionId}", sessionId);
            return Result.Failure<PaymentVerificationModel>(_localizer[nameof(PaymentResource.VerifyPayment_Failed)]);
        }
    }

    /// <summary>
    /// The stored secret key is encrypted and is decrypted again for every client built.
    /// </summary>
    private string GetStripeApiKey() => _encryptionService.DecryptText(_settingAccessorService.Settings.Payment.Stripe.SecretKey);

    /// <summary>
    /// ApiBase from settings sets the base URL that every request of this client goes to.
    /// </summary>
    private StripeClient CreateStripeClient() => new(GetStripeApiKey(), apiBase: _settingAccessorService.Settings.Payment.Stripe.ApiBase);
}
