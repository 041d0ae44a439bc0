// Stand-in for Zarinpal's payment API (a billing service, not rebuilt): plain HTTP on 127.0.0.1 for
// payment/request.json, which opens a payment and returns its authority, and payment/verify.json, which
// answers that the payment was not made: nothing here marks a payment paid.
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Text.Json.Nodes;

namespace PaymentHost;

public sealed class ZarinpalServer : LoopbackHttpServer
{
    public ConcurrentDictionary<string, JsonObject> Payments { get; } = new();

    protected override (int Status, JsonNode Body) Handle(string method, string path, NameValueCollection query, string body)
    {
        var request = JsonNode.Parse(body)!.AsObject();
        if (string.IsNullOrWhiteSpace((string?)request["merchant_id"]))
            return Error(-9, "The merchant id is missing.");
        if (path.EndsWith("/payment/request.json"))
        {
            var authority = "A" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            Payments[authority] = new JsonObject { ["amount"] = request["amount"]!.DeepClone(), ["paid"] = false, ["verified"] = false };
            return (200, new JsonObject { ["data"] = new JsonObject { ["code"] = 100, ["message"] = "Success", ["authority"] = authority } });
        }
        if (!path.EndsWith("/payment/verify.json") || !Payments.TryGetValue((string?)request["authority"] ?? "", out var payment))
            return Error(-54, "The authority is not valid.");
        if (!(bool)payment["paid"]! || (long)payment["amount"]! != (long)request["amount"]!)
            return Error(-51, "The payment was not made.");
        var code = (bool)payment["verified"]! ? 101 : 100;
        payment["verified"] = true;
        return (200, new JsonObject { ["data"] = new JsonObject { ["code"] = code, ["message"] = code == 100 ? "Paid" : "Verified", ["ref_id"] = Random.Shared.NextInt64(1_000_000, 10_000_000_000) } });
    }

    static (int, JsonNode) Error(int code, string message) =>
        (200, new JsonObject { ["errors"] = new JsonObject { ["code"] = code, ["message"] = message } });
}
