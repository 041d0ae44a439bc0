/*
 * Models the JSON exchanged with Zarinpal's gateway: a body that opens a payment, a body that
 * verifies one by its authority, and a reply envelope for each call. Each reply holds a data part,
 * with a result code and the authority or ref_id, beside an errors part with a code and message.
 * JsonPropertyName fixes each snake_case field name whatever naming policy the serializer options
 * set, and internal nesting keeps the types inside this assembly.
 */
using System.Text.Json.Serialization;

namespace SeldeLia.DevKit.Payment.Infrastructure.PaymentGateways.Zarinpal;

internal static class ZarinpalModels
{
    internal class ZarinpalRequestModel
    {
        /// <summary>
        /// null! only quiets the nullable-reference warning; until it is set the property still
        /// holds null at run time.
        /// </summary>
        [JsonPropertyName("merchant_id")] public string MerchantId { get; set; } = null!;
        [JsonPropertyName("amount")] public long Amount { get; set; }
        [JsonPropertyName("currency")] public string Currency { get; set; } = null!;
        [JsonPropertyName("description")] public string Description { get; set; } = null!;
        [JsonPropertyName("callback_url")] public string CallbackUrl { get; set; } = null!;
        [JsonPropertyName("email")] public string? Email { get; set; }
        [JsonPropertyName("metadata")] public Dictionary<string, string>? Metadata { get; set; }
    }

    internal class ZarinpalVerifyRequestModel
    {
        [JsonPropertyName("merchant_id")] public string MerchantId { get; set; } = null!;
        [JsonPropertyName("amount")] public long Amount { get; set; }
        [JsonPropertyName("authority")] public string Authority { get; set; } = null!;
    }

    internal class ZarinpalRequestResponse
    {
        /// <summary>
        /// Either part may be absent from a reply and then stays null, so a reader checks both Data
        /// and Errors before use.
        /// </summary>
        [JsonPropertyName("data")] public RequestData? Data { get; set; }
        [JsonPropertyName("errors")] public ZarinpalErrors? Errors { get; set; }
    }

    internal class RequestData
    {
        [JsonPropertyName("code")] public int Code { get; set; }
        [JsonPropertyName("authority")] public string? Authority { get; set; }
    }

    internal class ZarinpalVerifyResponse
    {
        [JsonPropertyName("data")] public VerifyData? Data { get; set; }
        [JsonPropertyName("errors")] public ZarinpalErrors? Errors { get; set; }
    }

    internal class VerifyData
    {
        [JsonPropertyName("code")] public int Code { get; set; }
        [JsonPropertyName("ref_id")] public long? RefId { get; set; }
    }

    internal class ZarinpalErrors
    {
        [JsonPropertyName("code")] public int Code { get; set; }
        [JsonPropertyName("message")] public string? Message { get; set; }
    }
}
