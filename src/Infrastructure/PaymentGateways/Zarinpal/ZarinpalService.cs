/*
 * Implements IPaymentGatewayService for Zarinpal in two HTTP round trips: CreateCheckoutSession
 * posts a payment request and turns the returned Authority into a redirect URL and session id, and
 * VerifyPayment takes that Authority, finds the matching order and posts a verification with the
 * amount recomputed from the order's price. Settings are read at call time, so the sandbox flag,
 * currency code, rate and decrypted merchant ID choose endpoints and amounts per call. Failures,
 * thrown exceptions included, are logged and returned as a Result with a localized message.
 */
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Models;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Resources;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways.Zarinpal;

internal class ZarinpalService : IPaymentGatewayService
{
    private readonly ILogger<ZarinpalService> _logger;
    private readonly IStringLocalizer<PaymentResource> _localizer;
    private readonly ISettingAccessorService _settingAccessorService;
    private readonly IEncryptionService _encryptionService;
    private readonly ApplicationSettings _applicationSettings;
    private readonly HttpClient _httpClient;
    private readonly IOrderRepository _orderRepository;

    /// <summary>
    /// Live endpoints for request, verify and start-pay; the three sandbox constants below mirror
    /// them, and each call picks one set by reading the Sandbox setting at that moment.
    /// </summary>
    private const string ZARINPAL_REQUEST_URL = "https://api.zarinpal.com/pg/v4/payment/request.json";
    private const string ZARINPAL_VERIFY_URL = "https://api.zarinpal.com/pg/v4/payment/verify.json";
    private const string ZARINPAL_START_PAY_URL = "https://www.zarinpal.com/pg/StartPay/";
    private const string ZARINPAL_SANDBOX_REQUEST_URL = "https://sandbox.zarinpal.com/pg/v4/payment/request.json";
    private const string ZARINPAL_SANDBOX_VERIFY_URL = "https://sandbox.zarinpal.com/pg/v4/payment/verify.json";
    private const string ZARINPAL_SANDBOX_START_PAY_URL = "https://sandbox.zarinpal.com/pg/StartPay/";

    public ZarinpalService(ISettingAccessorService settingAccessorService, ILogger<ZarinpalService> logger, IStringLocalizer<PaymentResource> localizer, ApplicationSettings applicationSettings, IEncryptionService encryptionService, HttpClient httpClient, IOrderRepository orderRepository)
    {
        _applicationSettings = applicationSettings;
        _settingAccessorService = settingAccessorService;
        _encryptionService = encryptionService;
        _logger = logger;
        _localizer = localizer;
        _httpClient = httpClient;
        _orderRepository = orderRepository;
    }

    /// <summary>
    /// On success SessionId is the Authority returned by the request call and RedirectUrl is the
    /// start-pay base with that Authority appended; VerifyPayment needs the same Authority to find
    /// the order.
    /// </summary>
    public async Task<Result<CheckoutSessionModel>> CreateCheckoutSession(string orderId, decimal amount, string customerEmail, string planSystemName)
    {
        try
        {
            var merchantId = GetZarinpalMerchantId();
            // A missing or blank decrypted merchant ID ends the call before any HTTP traffic.
            if (string.IsNullOrWhiteSpace(merchantId))
            {
                _logger.LogError("Zarinpal merchant ID is not configured for order {OrderId}", orderId);
                return Result.Failure<CheckoutSessionModel>(_localizer[PaymentResource.CreateCheckoutSession_Failed]);
            }

            // The callback URL joins the default site URL with the configured success path through
            // AddRelativeUrl; a null result is sent as an empty string.
            var callbackUrl = _applicationSettings.Default.Url.AddRelativeUrl(_settingAccessorService.Settings.Payment.SuccessUrl) ?? "";
            // For example plan "pro" and order "42" give "pro - Order: 42".
            var description = $"{planSystemName} - Order: {orderId}";

            var isSandbox = _settingAccessorService.Settings.Payment.Zarinpal.Sandbox;
            var requestUrl = isSandbox ? ZARINPAL_SANDBOX_REQUEST_URL : ZARINPAL_REQUEST_URL;

            // Currency and Amount come from the same setting check, so a non-Iranian configured
            // currency is converted to a rate-scaled amount and sent as IRT.
            var requestModel = new ZarinpalModels.ZarinpalRequestModel
            {
                MerchantId = merchantId,
                Currency = GetCurrency(),
                Amount = GetAmountInIranianCurrency(amount),
                Description = description,
                CallbackUrl = callbackUrl,
                Email = customerEmail,
                Metadata = new Dictionary<string, string> { { "OrderId", orderId } }
            };

            // A null naming policy applies no name conversion, and WhenWritingNull omits null
            // properties such as an absent Email instead of sending null.
            var jsonOptions = new JsonSerializerOptions
            {
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                PropertyNamingPolicy = null
            };

            // Only a prefix of the merchant ID is logged: the first eight characters, or fewer for
            // a shorter ID, followed by "...".
            _logger.LogDebug("Sending Zarinpal payment request to {Url} for order {OrderId} with merchant ID {MerchantId}", requestUrl, orderId, merchantId?.Substring(0, Math.Min(8, merchantId?.Length ?? 0)) + "...");

            // Network errors and timeouts thrown here fall through to the catch block and become
            // the same localized failure.
            var response = await _httpClient.PostAsJsonAsync(requestUrl, requestModel, jsonOptions);

            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync();
                _logger.LogError("Zarinpal API returned error status {StatusCode} for order {OrderId}. Response: {Response}", response.StatusCode, orderId, errorContent);
                return Result.Failure<CheckoutSessionModel>(_localizer[PaymentResource.CreateCheckoutSession_Failed]);
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            var zarinpalResponse = JsonSerializer.Deserialize<ZarinpalModels.ZarinpalRequestResponse>(responseContent, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // A success status is not enough: the body must hold Data with a non-blank Authority,
            // otherwise the Errors message, or "Unknown error", is logged.
            if (zarinpalResponse?.Data == null || string.IsNullOrWhiteSpace(zarinpalResponse.Data.Authority))
            {
                var errorMessage = zarinpalResponse?.Errors?.Message ?? "Unknown error";
                _logger.LogError("Failed to create Zarinpal payment request for order {OrderId}. Error: {Error}", orderId, errorMessage);
                return Result.Failure<CheckoutSessionModel>(_localizer[PaymentResource.CreateCheckoutSession_Failed]);
            }

            var startPayUrl = isSandbox ? ZARINPAL_SANDBOX_START_PAY_URL : ZARINPAL_START_PAY_URL;
            var paymentUrl = $"{startPayUrl}{zarinpalResponse.Data.Authority}";

            _logger.LogInformation("Created Zarinpal payment request for order {OrderId} with Authority {Authority}", orderId, zarinpalResponse.Data.Authority);

            return Result.Success(new CheckoutSessionModel
            {
                RedirectUrl = paymentUrl,
                SessionId = zarinpalResponse.Data.Authority
            });
        }
        catch (Exception ex)
        {
            // Any exception, including JSON parse errors, is logged and converted, so callers only
            // ever see a Result.
            _logger.LogError(ex, "Failed to create Zarinpal checkout session for order {OrderId}", orderId);
            return Result.Failure<CheckoutSessionModel>(_localizer[PaymentResource.CreateCheckoutSession_Failed]);
        }
    }

    /// <summary>
    /// IRR and IRT pass through unchanged; any other configured code is replaced by IRT, matching
    /// the rate conversion GetAmountInIranianCurrency applies to that case.
    /// </summary>
    private string GetCurrency()
    {
        if (_settingAccessorService.Settings.Payment.Currency.Code == "IRR" || _settingAccessorService.Settings.Payment.Currency.Code == "IRT")
        {
            return _settingAccessorService.Settings.Payment.Currency.Code;
        }

        return "IRT";
    }

    /// <summary>
    /// Turns a price in the configured currency into the whole-number amount sent to Zarinpal, used
    /// both when requesting and when verifying.
    /// </summary>
    private long GetAmountInIranianCurrency(decimal amount)
    {
        if (_settingAccessorService.Settings.Payment.Currency.Code == "IRR" || _settingAccessorService.Settings.Payment.Currency.Code == "IRT")
        {
            // Already in IRR or IRT, the amount is only rounded; Math.Round uses banker's
            // rounding, so 1500.5 becomes 1500 and 1501.5 becomes 1502.
            return (long)Math.Round(amount);
        }

        // Other currencies are scaled by CurrencyToTomanRate before rounding: 12.34 at a rate of
        // 100000 gives 1234000; an out-of-range product or cast throws OverflowException.
        return (long)Math.Round(amount * _settingAccessorService.Settings.Payment.Zarinpal.CurrencyToTomanRate);
    }

    /// <summary>
    /// Takes an Authority, matches it to a stored order through TransactionDetails.SessionId and
    /// posts a verification; only a response Data.Code of 100 counts as success.
    /// </summary>
    public async Task<Result<PaymentVerificationModel>> VerifyPayment(string authority)
    {
        try
        {
            // Checked before settings or storage are touched, so a blank Authority never reaches
            // the repository or the network.
            if (string.IsNullOrWhiteSpace(authority))
            {
                _logger.LogError("Zarinpal Authority is null or empty for payment verification");
                return Result.Failure<PaymentVerificationModel>(_localizer[PaymentResource.VerifyPayment_Failed]);
            }

            var merchantId = GetZarinpalMerchantId();
            if (string.IsNullOrWhiteSpace(merchantId))
            {
                _logger.LogError("Zarinpal merchant ID is not configured for payment verification with Authority {Authority}", authority);
                return Result.Failure<PaymentVerificationModel>(_localizer[PaymentResource.VerifyPayment_Failed]);
            }

            // Find order by Authority (stored in TransactionDetails.SessionId)
            var orders = await _orderRepository.GetListAsync();
            // Fetches the list from GetListAsync and filters it in memory; orders without
            // TransactionDetails are skipped by the null-conditional, and the unique SessionId
            // index allows at most one match.
            var order = orders.FirstOrDefault(o => o.TransactionDetails?.SessionId == authority);

            if (order == null)
            {
                _logger.LogError("Order not found for Zarinpal Authority {Authority}", authority);
                return Result.Failure<PaymentVerificationModel>(_localizer[PaymentResource.VerifyPayment_Failed]);
            }

            // Recomputed from the stored Price with the checkout conversion, so changing the
            // currency code or rate between the two calls changes the verified amount.
            var amount = GetAmountInIranianCurrency(order.Price);

            var isSandbox = _settingAccessorService.Settings.Payment.Zarinpal.Sandbox;
            var verifyUrl = isSandbox ? ZARINPAL_SANDBOX_VERIFY_URL : ZARINPAL_VERIFY_URL;

            var verifyRequest = new ZarinpalModels.ZarinpalVerifyRequestModel
            {
                MerchantId = merchantId,
                Authority = authority,
                Amount = amount
            };

            var jsonOptions = new JsonSerializerOptions
            {
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                PropertyNamingPolicy = null
            };

            _logger.LogDebug("Sending Zarinpal payment verification to {Url} for Authority {Authority}", verifyUrl, authority);

            var response = await _httpClient.PostAsJsonAsync(verifyUrl, verifyRequest, jsonOptions);

            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync();
                _logger.LogError("Zarinpal API returned error status {StatusCode} for Authority {Authority}. Response: {Response}", response.StatusCode, authority, errorContent);
                return Result.Failure<PaymentVerificationModel>(_localizer[PaymentResource.VerifyPayment_Failed]);
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            var verifyResponse = JsonSerializer.Deserialize<ZarinpalModels.ZarinpalVerifyResponse>(responseContent, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            if (verifyResponse?.Data == null)
            {
                var errorMessage = verifyResponse?.Errors?.Message ?? "Unknown error";
                _logger.LogError("Failed to verify Zarinpal payment for Authority {Authority}. Error: {Error}", authority, errorMessage);
                return Result.Failure<PaymentVerificationModel>(_localizer[PaymentResource.VerifyPayment_Failed]);
            }

            // Any Code other than 100 is rejected, even though the HTTP call and parsing
            // succeeded.
            if (verifyResponse.Data.Code != 100)
            {
                _logger.LogError("Zarinpal payment verification failed for Authority {Authority}. Code: {Code}", authority, verifyResponse.Data.Code);
                return Result.Failure<PaymentVerificationModel>(_localizer[PaymentResource.VerifyPayment_Failed]);
            }

            _logger.LogInformation("Zarinpal payment verified successfully for Authority {Authority}. RefId: {RefId}", authority, verifyResponse.Data.RefId);

            // TransactionId falls back to the Authority when no RefId is returned; CustomerId is
            // empty, and OrderType and SubscriptionId keep their defaults.
            return Result.Success(new PaymentVerificationModel
            {
                TransactionId = verifyResponse.Data.RefId?.ToString() ?? authority,
                CustomerId = string.Empty, // Zarinpal doesn't provide customer ID
                OrderId = order.Id
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to verify Zarinpal payment for Authority {Authority}", authority);
            return Result.Failure<PaymentVerificationModel>(_localizer[PaymentResource.VerifyPayment_Failed]);
        }
    }

    /// <summary>
    /// Not async, so the exception is thrown at the call itself rather than stored in a returned
    /// Task; the warning is logged first.
    /// </summary>
    public Task<Result<ChargeResult>> ChargeCustomerForRenewal(string customerId, decimal amount, string orderId)
    {
        // Zarinpal doesn't support automatic charging
        _logger.LogWarning("ChargeCustomerForRenewal called for Zarinpal, but Zarinpal does not support automatic charging. OrderId: {OrderId}", orderId);
        throw new NotImplementedException("Zarinpal does not support automatic charging. Manual renewal is required.");
    }

    /// <summary>
    /// The merchant ID is stored encrypted in settings and decrypted on every call; both callers
    /// reject a null or blank result before using it.
    /// </summary>
    private string? GetZarinpalMerchantId()
    {
        var merchantIdEncrypted = _settingAccessorService.Settings.Payment.Zarinpal.MerchantId;
        return _encryptionService.DecryptText(merchantIdEncrypted);
    }
}
